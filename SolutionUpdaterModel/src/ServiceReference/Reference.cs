namespace Solution.Updater.Model.ServiceReference {
    /// <summary>
    /// Service client for the server UpdateService.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class ClientServiceClient : System.ServiceModel.ClientBase<Solution.Updater.Model.ServiceReference.IClientService>, Solution.Updater.Model.ServiceReference.IClientService {
        
        public ClientServiceClient() {
        }
        
        public ClientServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ClientServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ClientServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ClientServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Gets solution knowledge from the server.
        /// </summary>
        /// <param name="version">Version number.</param>
        /// <param name="language">A language tag, such as "en-US".</param>
        /// <returns>URL for specifications of knowledge update.</returns>
        public string GetSolutionKnowledge(string version, string language) {
            return base.Channel.GetSolutionKnowledge(version, language);
        }
        
        /// <summary>
        /// Uploads user context redacted files to the server.
        /// </summary>
        /// <param name="clientId">Unique identification of the client.</param>
        /// <param name="content">Text in some form that can be sent.</param>
        public void UpdateUserContext(string clientId, string content) {
            base.Channel.UpdateUserContext(clientId, content);
        }
    }
}

namespace Solution.Updater.Model.ServiceReference {
    
    
    /// <summary>
    /// Service endpoint contract used by clients.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference.IClientService")]
    public interface IClientService {
        
        /// <summary>
        /// Gets solution knowledge from the server.
        /// </summary>
        /// <param name="version">Version number.</param>
        /// <param name="language">A language tag, such as "en-US".</param>
        /// <returns>URL for specifications of knowledge update.</returns>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/GetSolutionKnowledge", ReplyAction="http://tempuri.org/IClientService/GetSolutionKnowledgeResponse")]
        string GetSolutionKnowledge(string version, string language);
        
        /// <summary>
        /// Uploads user context redacted files to the server.
        /// </summary>
        /// <param name="clientId">Unique identification of the client.</param>
        /// <param name="content">Text in some form that can be sent.</param>
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IClientService/UpdateUserContext", ReplyAction="http://tempuri.org/IClientService/UpdateUserContextResponse")]
        void UpdateUserContext(string clientId, string content);
    }
}
