namespace Shoozla.StatisticsService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="StatisticsService.IUsageStatistics")]
    public interface IUsageStatistics {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUsageStatistics/SoftwareStarted", ReplyAction="http://tempuri.org/IUsageStatistics/SoftwareStartedResponse")]
        void SoftwareStarted(string usageMethod);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUsageStatistics/GetLastVersion", ReplyAction="http://tempuri.org/IUsageStatistics/GetLastVersionResponse")]
        string GetLastVersion();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/IUsageStatistics/GetLastVersionURI", ReplyAction="http://tempuri.org/IUsageStatistics/GetLastVersionURIResponse")]
        System.Uri GetLastVersionURI();
    }
}

namespace Shoozla.StatisticsService {
    /// <summary>
    /// Vengono utilizzate informazioni da This is the service object that will record software uses and returns the latest software version.
    /// </summary>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    public partial class UsageStatisticsClient : System.ServiceModel.ClientBase<Shoozla.StatisticsService.IUsageStatistics>, Shoozla.StatisticsService.IUsageStatistics {
        
        public UsageStatisticsClient() : 
                base(UsageStatisticsClient.GetDefaultBinding(), UsageStatisticsClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.BasicHttpBinding_IUsageStatistics.ToString();
        }
        
        public UsageStatisticsClient(EndpointConfiguration endpointConfiguration) : 
                base(UsageStatisticsClient.GetBindingForEndpoint(endpointConfiguration), UsageStatisticsClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public UsageStatisticsClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(UsageStatisticsClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public UsageStatisticsClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(UsageStatisticsClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public UsageStatisticsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Registers software uses anonimously.
        /// </summary>
        public void SoftwareStarted(string usageMethod) {
            base.Channel.SoftwareStarted(usageMethod);
        }
        
        /// <summary>
        /// Returns the latest software version.
        /// </summary>
        public string GetLastVersion() {
            return base.Channel.GetLastVersion();
        }
        
        /// <summary>
        /// Returns the address of the latest software version.
        /// </summary>
        public System.Uri GetLastVersionURI() {
            return base.Channel.GetLastVersionURI();
        }
        
        public static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IUsageStatistics)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IUsageStatistics1)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = int.MaxValue;
                result.AllowCookies = true;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Impossibile trovare un endpoint con il nome \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IUsageStatistics)) {
                return new System.ServiceModel.EndpointAddress("http://tempuri.org/UsageStatistics");
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IUsageStatistics1)) {
                return new System.ServiceModel.EndpointAddress("http://stats.example/UsageStatisticsService/UsageStatistics.svc");
            }
            throw new System.InvalidOperationException(string.Format("Impossibile trovare un endpoint con il nome \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return UsageStatisticsClient.GetBindingForEndpoint(EndpointConfiguration.BasicHttpBinding_IUsageStatistics);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return UsageStatisticsClient.GetEndpointAddress(EndpointConfiguration.BasicHttpBinding_IUsageStatistics);
        }
        
        public enum EndpointConfiguration {
            
            BasicHttpBinding_IUsageStatistics,
            
            BasicHttpBinding_IUsageStatistics1,
        }
    }
}
