using Xunit;
using Assert = Xunit.Assert;
using WSForwardingInfos = PlatinumView.WSForwardingInfos;

namespace Tests.PlatinumView
{
    /// <summary>
    /// The workstation subscription flags go to the other console through the service proxy type and come back
    /// </summary>
    public class WorkstationDataContractTests
    {
        [Fact]
        public void ForwardingFlagsSurviveTheTripThroughTheServiceType()
        {
            WSForwardingInfos sent = new WSForwardingInfos { hasToForwardPositions = true, hasToForwardFlips = false, canQueryExposuresAllowed = true };

            WSForwardingInfos back = WSForwardingInfos.ConvertFromServiceType(WSForwardingInfos.ConvertToServiceType(sent));

            Assert.True(back.hasToForwardPositions);
            Assert.False(back.hasToForwardFlips);
            Assert.True(back.canQueryExposuresAllowed);
            Assert.False(back.hasToForwardLIH);
            Assert.False(back.hasToForwardDatabaseUpdateQuery);
        }
    }
}
