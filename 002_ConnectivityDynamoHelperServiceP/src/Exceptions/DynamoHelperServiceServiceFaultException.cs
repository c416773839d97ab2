/*
 * Wraps a service FaultException, kept as the inner exception, with a message pointing to
 * installing the Revit Core Engine integration.
 */
using System;
using System.ServiceModel;

namespace Connectivity.DynamoHelperServiceProxy.Exceptions
{
    public class DynamoHelperServiceServiceFaultException : Exception
    {
        public DynamoHelperServiceServiceFaultException(FaultException ex) :
            base("Unable to initialize the Dynamo Helper Service.  Make sure the Revit Core Engine integration is installed.", ex)
        {}
    }
}
