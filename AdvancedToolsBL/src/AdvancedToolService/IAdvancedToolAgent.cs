namespace AdvancedToolsBL.AdvancedToolService {
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="AdvancedToolService.IAdvancedToolAgent")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IAdvancedToolAgent {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdvancedToolAgent/RestoreToRecoveryConfig", ReplyAction="http://tempuri.org/IAdvancedToolAgent/RestoreToRecoveryConfigResponse")]
        void RestoreToRecoveryConfig();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IAdvancedToolAgent/TryToCommunication", ReplyAction="http://tempuri.org/IAdvancedToolAgent/TryToCommunicationResponse")]
        void TryToCommunication();
    }
}
