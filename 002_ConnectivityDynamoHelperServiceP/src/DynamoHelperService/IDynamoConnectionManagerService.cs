#region 

using System.CodeDom.Compiler;
using System.ServiceModel;

#endregion

#pragma warning disable 1591    

namespace Connectivity.DynamoHelperServiceProxy.DynamoHelperService
{
    [ServiceContract(Namespace="http://AutodeskDM/DynamoConnectionManager/", ConfigurationName="DynamoHelperService.IDynamoConnectionManagerService")]
    [GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IDynamoConnectionManagerService
    {
        [OperationContract(Action="http://AutodeskDM/DynamoConnectionManager/IDynamoConnectionManagerService/ReserveDynamoHostChannel", ReplyAction="http://AutodeskDM/DynamoConnectionManager/IDynamoConnectionManagerService/ReserveDynamoHost" +
            "ChannelResponse")]
        string ReserveDynamoHostChannel(bool immediateOrFail);

        [OperationContract(Action="http://AutodeskDM/DynamoConnectionManager/IDynamoConnectionManagerService/ReleaseDynamoHostChannel", ReplyAction="http://AutodeskDM/DynamoConnectionManager/IDynamoConnectionManagerService/ReleaseDynamo" +
            "HostChannelResponse")]
        void ReleaseDynamoHostChannel(string channelName);    
    }
}

#pragma warning restore 1591
