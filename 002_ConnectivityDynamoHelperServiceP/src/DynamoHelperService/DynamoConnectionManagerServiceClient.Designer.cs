#pragma warning disable 1591

namespace Connectivity.DynamoHelperServiceProxy.DynamoHelperService {

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class DynamoConnectionManagerServiceClient : System.ServiceModel.ClientBase<Connectivity.DynamoHelperServiceProxy.DynamoHelperService.IDynamoConnectionManagerService>, Connectivity.DynamoHelperServiceProxy.DynamoHelperService.IDynamoConnectionManagerService {
        
        public DynamoConnectionManagerServiceClient() {
        }
        
        public DynamoConnectionManagerServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public string ReserveDynamoHostChannel(bool immediateOrFail) {
            return base.Channel.ReserveDynamoHostChannel(immediateOrFail);
        }
        
        public void ReleaseDynamoHostChannel(string channelName) {
            base.Channel.ReleaseDynamoHostChannel(channelName);
        }
    }
}
#pragma warning restore 1591
