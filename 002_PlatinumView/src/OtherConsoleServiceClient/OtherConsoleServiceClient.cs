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
    
    [System.Runtime.Serialization.DataContractAttribute(Name="UnitValue", Namespace="http://schemas.datacontract.org/2004/07/PlatinumView")]
    [System.SerializableAttribute()]
    public class UnitValue : System.ComponentModel.INotifyPropertyChanged {
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double axisPosition { get; set; }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PlatinumView.OtherConsoleServiceClient.Unit unit { get; set; }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="Unit", Namespace="http://schemas.datacontract.org/2004/07/PlatinumView")]
    public class Unit {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string myID { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public double myMultiplyFactor { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int myCathegory { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="SubscriptionStatus", Namespace="http://schemas.datacontract.org/2004/07/PlatinumView")]
    public class SubscriptionStatus {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PlatinumView.OtherConsoleServiceClient.AxisPositions collimatorCross { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PlatinumView.OtherConsoleServiceClient.AxisPositions collimatorLong { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PlatinumView.OtherConsoleServiceClient.AxisPositions tableTilting { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="WSForwardingInfos", Namespace="http://schemas.datacontract.org/2004/07/PlatinumView")]
    public class WSForwardingInfos {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardPositions { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardLIH { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardDetectorSelection { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardFlips { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardGeneratorPresetsResults { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardGeneratorErrors { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardGeneratorInfos { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardTablePresetsResults { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardPostExposureSettings { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool hasToForwardDatabaseUpdateQuery { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool canQueryExposuresAllowed { get; set; }
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Name="WorkstationCommunicationInfos", Namespace="http://schemas.datacontract.org/2004/07/PlatinumView")]
    public class WorkstationCommunicationInfos {
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int myWorkstationType { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PlatinumView.OtherConsoleServiceClient.WSForwardingInfos myWorkstationSubscriptions { get; set; }
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PlatinumView.OtherConsoleServiceClient.SubscriptionStatus myDuetSubscriptions { get; set; }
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
