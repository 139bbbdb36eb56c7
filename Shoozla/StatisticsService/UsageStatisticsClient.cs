/*
 * Adds constructors to the partial WCF client that select a configured endpoint by name and can
 * replace its address with a string or an EndpointAddress; each one passes straight to the base
 * client.
 */
namespace Shoozla.StatisticsService {
  using System;
using System.ServiceModel;
  using System.ServiceModel.Channels;

    public partial class UsageStatisticsClient {
        public UsageStatisticsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public UsageStatisticsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public UsageStatisticsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
    }
}
