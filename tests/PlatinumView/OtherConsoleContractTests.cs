/*
 * Hosts an OtherConsoleEnd on a free loopback port and talks to it through the generated client.
 * Both ends use the same binding and address helpers, so the checks cover what actually crosses
 * the wire. xUnit builds a new class instance for each test, so each test gets its own host and
 * client, and Dispose aborts both. The first test sends workstation infos and waits on an event
 * until the service has them. The second sets the answer before calling the request-reply
 * operation, then converts the reply back to the local type.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using Xunit;
using Assert = Xunit.Assert;
using PV = PlatinumView;
using Proxy = PlatinumView.OtherConsoleServiceClient;

namespace Tests.PlatinumView
{
    /// <summary>
    /// The other console's end of the link: answers as a console would, records what it receives
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class OtherConsoleEnd : PV.IOtherConsoleService
    {
        /// <summary>
        /// Written on the service's thread. The test reads it only after waiting on oneWayArrived.
        /// </summary>
        public PV.WorkstationCommunicationInfos received;
        public readonly ManualResetEvent oneWayArrived = new ManualResetEvent(false);
        /// <summary>
        /// What isWorkstationCommunicationEstablished returns; a test must set it before calling
        /// the client, and it stays null until then.
        /// </summary>
        public PV.WorkstationCommunicationInfos toAnswer;

        /// <summary>
        /// Returns the manager's static remoteMachineIsSleeping value as it stands.
        /// </summary>
        public int isActive() { return PV.OtherConsoleManager.remoteMachineIsSleeping; }
        public void workstationCommunicationEstablished(PV.WorkstationCommunicationInfos workstationUsed) { received = workstationUsed; oneWayArrived.Set(); }
        public PV.WorkstationCommunicationInfos isWorkstationCommunicationEstablished() { return toAnswer; }
        /// <summary>
        /// This and the operations below do nothing or return fixed values (isXRLocked true,
        /// askIfMAGForbidden false). These tests check only the two workstation operations.
        /// </summary>
        public void BELVEVEXSends(byte[] q) { }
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
        /// <summary>
        /// The single instance handed to ServiceHost. WCF accepts a ready-made service instance
        /// only with InstanceContextMode.Single, which the class declares.
        /// </summary>
        readonly OtherConsoleEnd otherConsole = new OtherConsoleEnd();
        readonly ServiceHost host;
        readonly Proxy.OtherConsoleServiceClient client;

        public OtherConsoleContractTests()
        {
            // Port 0 lets the system pick a free port. The listener is stopped at once so the host
            // can bind that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            // Host and client take their address and binding from the same helpers, so they agree
            // on both.
            string address = PV.OtherConsoleServiceBinding.getAddress("127.0.0.1", port);
            host = new ServiceHost(otherConsole);
            host.AddServiceEndpoint(typeof(PV.IOtherConsoleService), PV.OtherConsoleServiceBinding.getServiceBinding(), address);
            // The host is open before any test calls through the client.
            host.Open();
            client = new Proxy.OtherConsoleServiceClient(PV.OtherConsoleServiceBinding.getServiceBinding(), new EndpointAddress(address));
        }

        public void Dispose()
        {
            // Abort tears the client channel and then the host down without waiting for a graceful
            // close.
            client.Abort();
            host.Abort();
        }

        [Fact]
        public void WorkstationInfosReachTheOtherConsoleWhole()
        {
            // The client's contract uses the generated proxy types, so the local flags and status
            // are mapped with ConvertToServiceType. The service receives them as the local PV
            // types.
            PV.WSForwardingInfos flags = new PV.WSForwardingInfos { hasToForwardLIH = true, canQueryExposuresAllowed = true };
            PV.SubscriptionStatus duet = new PV.SubscriptionStatus();
            Proxy.WorkstationCommunicationInfos sent = new Proxy.WorkstationCommunicationInfos
            {
                myWorkstationType = PV.WorkstationTypes.BELVEVEX,
                myWorkstationSubscriptions = PV.WSForwardingInfos.ConvertToServiceType(flags),
                myDuetSubscriptions = PV.SubscriptionStatus.ConvertToServiceType(duet)
            };

            // This call can return before the service has run it, so the test waits up to 5
            // seconds on oneWayArrived.
            client.workstationCommunicationEstablished(sent);

            Assert.True(otherConsole.oneWayArrived.WaitOne(5000));
            PV.WorkstationCommunicationInfos got = otherConsole.received;
            Assert.NotNull(got);
            Assert.Equal(PV.WorkstationTypes.BELVEVEX, got.myWorkstationType);
            Assert.True(got.myWorkstationSubscriptions.hasToForwardLIH);
            Assert.True(got.myWorkstationSubscriptions.canQueryExposuresAllowed);
            // duet is default-constructed, so these compare its default nested axis and unit data
            // on both ends, after serialisation.
            Assert.Equal(duet.collimatorLong.IHMhCode, got.myDuetSubscriptions.collimatorLong.IHMhCode);
            Assert.Equal(duet.tableTilting.unit.myID, got.myDuetSubscriptions.tableTilting.unit.myID);
        }

        [Fact]
        public void WorkstationStatusComesBackAsTheLocalType()
        {
            PV.SubscriptionStatus duet = new PV.SubscriptionStatus
            {
                collimatorCross = new PV.AxisPositions(12.5, PV.Units.Instance.cm, 9),
                collimatorLong = new PV.AxisPositions(30, PV.Units.Instance.mm, 10),
                tableTilting = new PV.AxisPositions(-45, PV.Units.Instance.degrees, 3)
            };
            // Set before the call so the service has it to answer with; myWorkstationSubscriptions
            // is left null.
            otherConsole.toAnswer = new PV.WorkstationCommunicationInfos { myWorkstationType = PV.WorkstationTypes.Wandong, myDuetSubscriptions = duet };

            // The reply arrives as the proxy type, and ConvertFromServiceData maps it back to the
            // local one.
            PV.WorkstationCommunicationInfos back = PV.WorkstationCommunicationInfos.ConvertFromServiceData(client.isWorkstationCommunicationEstablished());

            Assert.Equal(PV.WorkstationTypes.Wandong, back.myWorkstationType);
            // A null subscription object stays null after the round trip.
            Assert.Null(back.myWorkstationSubscriptions);
            Assert.Equal(12.5, back.myDuetSubscriptions.collimatorCross.axisPosition);
            // The unit comes back identified by its id.
            Assert.Equal("cm", back.myDuetSubscriptions.collimatorCross.unit.myID);
            Assert.Equal(30, back.myDuetSubscriptions.collimatorLong.axisPosition);
            Assert.Equal(-45, back.myDuetSubscriptions.tableTilting.axisPosition);
            Assert.Equal(3, back.myDuetSubscriptions.tableTilting.IHMhCode);
        }
    }
}
