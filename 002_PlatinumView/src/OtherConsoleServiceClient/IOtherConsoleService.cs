namespace PlatinumView.OtherConsoleServiceClient {
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="OtherConsoleServiceClient.IOtherConsoleService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IOtherConsoleService {
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/sleep")]
        void sleep(bool force);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOtherConsoleService/isActive", ReplyAction="http://tempuri.org/IOtherConsoleService/isActiveResponse")]
        int isActive();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/canActivate")]
        void canActivate(bool ok);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/workstationCommunicationEstablished")]
        void workstationCommunicationEstablished(WorkstationCommunicationInfos workstationUsed);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOtherConsoleService/isWorkstationCommunicationEstablished", ReplyAction="http://tempuri.org/IOtherConsoleService/isWorkstationCommunicationEstablishedResponse")]
        WorkstationCommunicationInfos isWorkstationCommunicationEstablished();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOtherConsoleService/isXRLocked", ReplyAction="http://tempuri.org/IOtherConsoleService/isXRLockedResponse")]
        bool isXRLocked();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IOtherConsoleService/askIfMAGForbidden", ReplyAction="http://tempuri.org/IOtherConsoleService/askIfMAGForbiddenResponse")]
        bool askIfMAGForbidden();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/BELVEVEXSends")]
        void BELVEVEXSends(byte[] query);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/answerToBELVEVEX")]
        void answerToBELVEVEX(byte[] answer);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/hasToWaitForJoysticksReleased")]
        void hasToWaitForJoysticksReleased();
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/reloadDatabase")]
        void reloadDatabase(bool workstationChanged);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/preparationPressed")]
        void preparationPressed(bool pressed);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/fluoroscopyPressed")]
        void fluoroscopyPressed(bool pressed);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/masterGeneratorEvent")]
        void masterGeneratorEvent(string message);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/XRLocked")]
        void XRLocked(bool locked);
        
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://tempuri.org/IOtherConsoleService/forbiddenMAG")]
        void forbiddenMAG(bool forbidden);
    }
}
