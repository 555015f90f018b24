using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Xunit;
using Assert = Xunit.Assert;
using PV = PlatinumView;
using Proxy = PlatinumView.OtherConsoleServiceClient;

namespace Tests.PlatinumView.E
{
    /// <summary>
    /// The other console's end of the link: answers as a console would, records what it receives
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class OtherConsoleEnd : PV.IOtherConsoleService
    {
        public PV.WorkstationCommunicationInfos received;
        public byte[] query;
        public readonly ManualResetEvent oneWayArrived = new ManualResetEvent(false);
        public PV.WorkstationCommunicationInfos toAnswer;

        public int isActive() { return PV.OtherConsoleManager.remoteMachineIsSleeping; }
        public void workstationCommunicationEstablished(PV.WorkstationCommunicationInfos workstationUsed) { received = workstationUsed; oneWayArrived.Set(); }
        public PV.WorkstationCommunicationInfos isWorkstationCommunicationEstablished() { return toAnswer; }
        public void BELVEVEXSends(byte[] q) { query = q; oneWayArrived.Set(); }
        public void sleep(bool force) { }
        public void canActivate(bool ok) { }
        public bool isXRLocked() { return true; }
        public bool askIfMAGForbidden() { return false; }
        public void answerToBELVEVEX(byte[] answer) { }
        public void hasToWaitForJoysticksReleased() { }
        public void reloadDatabase(bool workstationChanged) { }
        public void preparationPressed(bool pressed) { }
        public void fluoroscopyPressed(bool pressed) { }
        public void masterGeneratorEvent(string message) { }
        public void XRLocked(bool locked) { }
        public void forbiddenMAG(bool forbidden) { }
    }

    /// <summary>
    /// The console's generated client against the server contract, over the link's net.tcp binding on 127.0.0.1
    /// </summary>
    public class OtherConsoleContractTests : IDisposable
    {
        readonly OtherConsoleEnd otherConsole = new OtherConsoleEnd();
        readonly ServiceHost host;
        readonly Proxy.OtherConsoleServiceClient client;

        public OtherConsoleContractTests()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string address = PV.OtherConsoleServiceBinding.getAddress("127.0.0.1", port);
            host = new ServiceHost(otherConsole);
            host.AddServiceEndpoint(typeof(PV.IOtherConsoleService), PV.OtherConsoleServiceBinding.getServiceBinding(), address);
            host.Open();
            client = new Proxy.OtherConsoleServiceClient(PV.OtherConsoleServiceBinding.getServiceBinding(), new EndpointAddress(address));
        }

        public void Dispose()
        {
            client.Abort();
            host.Abort();
        }

        [Fact]
        public void WorkstationInfosReachTheOtherConsoleWhole()
        {
            PV.WSForwardingInfos flags = new PV.WSForwardingInfos { hasToForwardLIH = true, canQueryExposuresAllowed = true };
            PV.SubscriptionStatus duet = new PV.SubscriptionStatus();
            Proxy.WorkstationCommunicationInfos sent = new Proxy.WorkstationCommunicationInfos
            {
                myWorkstationType = PV.WorkstationTypes.BELVEVEX,
                myWorkstationSubscriptions = PV.WSForwardingInfos.ConvertToServiceType(flags),
                myDuetSubscriptions = PV.SubscriptionStatus.ConvertToServiceType(duet)
            };

            client.workstationCommunicationEstablished(sent);

            Assert.True(otherConsole.oneWayArrived.WaitOne(5000));
            PV.WorkstationCommunicationInfos got = otherConsole.received;
            Assert.NotNull(got);
            Assert.Equal(PV.WorkstationTypes.BELVEVEX, got.myWorkstationType);
            Assert.True(got.myWorkstationSubscriptions.hasToForwardLIH);
            Assert.True(got.myWorkstationSubscriptions.canQueryExposuresAllowed);
            Assert.Equal(duet.collimatorLong.IHMhCode, got.myDuetSubscriptions.collimatorLong.IHMhCode);
            Assert.Equal(duet.tableTilting.unit.myID, got.myDuetSubscriptions.tableTilting.unit.myID);
        }

        [Fact]
        public void WorkstationStatusComesBackAsTheLocalType()
        {
            otherConsole.toAnswer = new PV.WorkstationCommunicationInfos { myWorkstationType = PV.WorkstationTypes.Wandong, myDuetSubscriptions = new PV.SubscriptionStatus() };

            PV.WorkstationCommunicationInfos back = PV.WorkstationCommunicationInfos.ConvertFromServiceData(client.isWorkstationCommunicationEstablished());

            Assert.Equal(PV.WorkstationTypes.Wandong, back.myWorkstationType);
            Assert.Null(back.myWorkstationSubscriptions);
            Assert.Equal(otherConsole.toAnswer.myDuetSubscriptions.collimatorCross.axisPosition, back.myDuetSubscriptions.collimatorCross.axisPosition);
        }

        [Fact]
        public void RelayedBELVEVEXQueryArrivesUnchanged()
        {
            byte[] query = { 3, 6, 2, 0, 0, 3, 0, 0 };

            client.BELVEVEXSends(query);

            Assert.True(otherConsole.oneWayArrived.WaitOne(5000));
            Assert.Equal(query, otherConsole.query);
        }
    }
}
