namespace Shoozla.StatisticsService {
  using System;
using System.ServiceModel;
  using System.ServiceModel.Channels;

    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class UsageStatisticsClient : System.ServiceModel.ClientBase<IUsageStatistics>, IUsageStatistics {
        public UsageStatisticsClient() {
        }
        
        public UsageStatisticsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UsageStatisticsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UsageStatisticsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UsageStatisticsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public void SoftwareStarted(string usageMethod) {
            base.Channel.SoftwareStarted(usageMethod);
        }
        
        public string GetLastVersion() {
            return base.Channel.GetLastVersion();
        }
        
        public System.Uri GetLastVersionURI() {
            return base.Channel.GetLastVersionURI();
        }
    }
}
