/*
 * Wraps a WCF EndpointNotFoundException, kept as the inner exception, with a message telling the
 * caller to start the service.
 */
using System;
using System.ServiceModel;

namespace Connectivity.DynamoHelperServiceProxy.Exceptions
{
    public class DynamoHelperServiceEndpointNotFoundException : Exception
    {
        public DynamoHelperServiceEndpointNotFoundException(EndpointNotFoundException endpointEx) : 
            base("Dynamo Helper Service endpoint not found.  Make sure the service is started." , endpointEx)
        {}
    }
}
