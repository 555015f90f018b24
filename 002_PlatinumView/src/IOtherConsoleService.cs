using System;
using System.ServiceModel;

namespace PlatinumView
{
    /// <summary>
    /// Server side of the other console contract (the client side is OtherConsoleServiceClient.IOtherConsoleService):
    /// same name, default namespace and operations, so both ends agree on the actions
    /// </summary>
    [ServiceContract]
    public interface IOtherConsoleService
    {
        [OperationContract(IsOneWay = true)]
        void sleep(bool force);

        [OperationContract]
        int isActive();

        [OperationContract(IsOneWay = true)]
        void canActivate(bool ok);

        [OperationContract(IsOneWay = true)]
        void workstationCommunicationEstablished(WorkstationCommunicationInfos workstationUsed);

        [OperationContract]
        WorkstationCommunicationInfos isWorkstationCommunicationEstablished();

        [OperationContract]
        bool isXRLocked();

        [OperationContract]
        bool askIfMAGForbidden();

        [OperationContract(IsOneWay = true)]
        void BELVEVEXSends(byte[] query);

        [OperationContract(IsOneWay = true)]
        void answerToBELVEVEX(byte[] answer);

        [OperationContract(IsOneWay = true)]
        void hasToWaitForJoysticksReleased();

        [OperationContract(IsOneWay = true)]
        void reloadDatabase(bool workstationChanged);

        [OperationContract(IsOneWay = true)]
        void preparationPressed(bool pressed);

        [OperationContract(IsOneWay = true)]
        void fluoroscopyPressed(bool pressed);

        [OperationContract(IsOneWay = true)]
        void masterGeneratorEvent(string message);

        [OperationContract(IsOneWay = true)]
        void XRLocked(bool locked);

        [OperationContract(IsOneWay = true)]
        void forbiddenMAG(bool forbidden);
    }

    /// <summary>
    /// The net.tcp binding of both ends of the other console link (no app.config: built in code as the console service does)
    /// </summary>
    public static class OtherConsoleServiceBinding
    {
        public static NetTcpBinding getServiceBinding()
        {
            NetTcpBinding binding = new NetTcpBinding();
            binding.CloseTimeout = new TimeSpan(0, 0, 6);
            binding.OpenTimeout = new TimeSpan(0, 0, 6);
            binding.SendTimeout = new TimeSpan(0, 0, 3);

            NetTcpSecurity security = new NetTcpSecurity();
            security.Mode = SecurityMode.None;
            binding.Security = security;

            return binding;
        }

        public static string getAddress(string ip, int? port)
        {
            return "net.tcp://" + ip + ":" + port + "/OtherConsoleService";
        }
    }
}
