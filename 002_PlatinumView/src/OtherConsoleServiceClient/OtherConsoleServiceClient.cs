namespace PlatinumView.OtherConsoleServiceClient {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="AxisPositions", Namespace="http://schemas.datacontract.org/2004/07/PlatinumView")]
    [System.SerializableAttribute()]
    public class AxisPositions : PlatinumView.OtherConsoleServiceClient.UnitValue {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ushort IHMhCodeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ushort IHMhCode {
            get {
                return this.IHMhCodeField;
            }
            set {
                if ((this.IHMhCodeField.Equals(value) != true)) {
                    this.IHMhCodeField = value;
                    this.RaisePropertyChanged("IHMhCode");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class OtherConsoleServiceClient : System.ServiceModel.ClientBase<PlatinumView.OtherConsoleServiceClient.IOtherConsoleService>, PlatinumView.OtherConsoleServiceClient.IOtherConsoleService {
        
        public OtherConsoleServiceClient() {
        }
        
        public OtherConsoleServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public OtherConsoleServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OtherConsoleServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public OtherConsoleServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void sleep(bool force) {
            base.Channel.sleep(force);
        }
        
        public int isActive() {
            return base.Channel.isActive();
        }
        
        public void canActivate(bool ok) {
            base.Channel.canActivate(ok);
        }
        
        public void workstationCommunicationEstablished(PlatinumView.OtherConsoleServiceClient.WorkstationCommunicationInfos workstationUsed) {
            base.Channel.workstationCommunicationEstablished(workstationUsed);
        }
        
        public PlatinumView.OtherConsoleServiceClient.WorkstationCommunicationInfos isWorkstationCommunicationEstablished() {
            return base.Channel.isWorkstationCommunicationEstablished();
        }
        
        public bool isXRLocked() {
            return base.Channel.isXRLocked();
        }
        
        public bool askIfMAGForbidden() {
            return base.Channel.askIfMAGForbidden();
        }
        
        public void BELVEVEXSends(byte[] query) {
            base.Channel.BELVEVEXSends(query);
        }
        
        public void answerToBELVEVEX(byte[] answer) {
            base.Channel.answerToBELVEVEX(answer);
        }
        
        public void hasToWaitForJoysticksReleased() {
            base.Channel.hasToWaitForJoysticksReleased();
        }
        
        public void reloadDatabase(bool workstationChanged) {
            base.Channel.reloadDatabase(workstationChanged);
        }
        
        public void preparationPressed(bool pressed) {
            base.Channel.preparationPressed(pressed);
        }
        
        public void fluoroscopyPressed(bool pressed) {
            base.Channel.fluoroscopyPressed(pressed);
        }
        
        public void masterGeneratorEvent(string message) {
            base.Channel.masterGeneratorEvent(message);
        }
        
        public void XRLocked(bool locked) {
            base.Channel.XRLocked(locked);
        }
        
        public void forbiddenMAG(bool forbidden) {
            base.Channel.forbiddenMAG(forbidden);
        }
    }
}
