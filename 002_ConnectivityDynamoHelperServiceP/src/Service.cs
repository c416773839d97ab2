/*
 * Static gateway to the Dynamo Helper Service: each call builds a fresh WCF client over
 * WSHttpBinding to a fixed local endpoint, makes one request and closes it. Failures abort the
 * client and are rethrown as one of two wrapper exceptions or a generic Exception, always keeping
 * the original as inner exception.
 */
using System;
using System.Configuration;
using System.ServiceModel;

using Connectivity.DynamoHelperServiceProxy.DynamoHelperService;
using Connectivity.DynamoHelperServiceProxy.Exceptions;

namespace Connectivity.DynamoHelperServiceProxy
{
    public class Service
    {
        #region Private Constants
        private const int DEFAULT_TIMEOUT = 600;
        #endregion

        #region Private Static Methods
        private static DynamoConnectionManagerServiceClient GetClient()
        {
            int timeout;

            // The setting is in seconds; if it is missing or not an integer, 600 seconds (ten
            // minutes) is used for both send and receive.
            if (!int.TryParse(ConfigurationManager.AppSettings["DynamoHelperServiceTimeout"], out timeout))
                timeout = DEFAULT_TIMEOUT;
            
            var binding = new WSHttpBinding {SendTimeout = new TimeSpan(0, 0, timeout), ReceiveTimeout = new TimeSpan(0, 0, timeout) };

            var remoteAddress = new EndpointAddress("http://localhost:8000/DynamoHelperService/service");

            return new DynamoConnectionManagerServiceClient(binding, remoteAddress);
        }
        #endregion

        #region Public Static Methods
        public static string ReserveDynamoHostChannel(bool immediateOrFail)
        {
            var dynamoHostChannelName = string.Empty;
            DynamoConnectionManagerServiceClient client = null;

            try
            {
                client = GetClient();

                dynamoHostChannelName = client.ReserveDynamoHostChannel(immediateOrFail);

                // Close runs only after a successful call; an exception thrown by Close itself
                // also lands in the catch below.
                client.Close();
            }
            catch (Exception ex)
            {
                // Abort rather than Close, because the channel may be faulted and Close on a
                // faulted channel would throw again, hiding the original error.
                if (client != null)
                    client.Abort();

                if (ex is EndpointNotFoundException)
                    throw new DynamoHelperServiceEndpointNotFoundException((EndpointNotFoundException) ex);

                if (ex is FaultException)
                    throw new DynamoHelperServiceServiceFaultException((FaultException)ex);

                // Anything else, such as a timeout or a failure inside GetClient (where client
                // stays null), becomes a generic Exception.
                throw new Exception("Unable to connect to DynamoHelperService.", ex);
            }

            return dynamoHostChannelName;
        }

        public static void ReleaseDynamoHostChannel(string channelName)
        {
            DynamoConnectionManagerServiceClient client = null;

            try
            {
                client = GetClient();

                client.ReleaseDynamoHostChannel(channelName);

                client.Close();
            }
            catch (Exception ex)
            {
                // Same error mapping as ReserveDynamoHostChannel, so
                // DynamoHostChannelHelper.Dispose can throw these wrapper exceptions too.
                if (client != null)
                    client.Abort();

                if (ex is EndpointNotFoundException)
                    throw new DynamoHelperServiceEndpointNotFoundException((EndpointNotFoundException)ex);

                if (ex is FaultException)
                    throw new DynamoHelperServiceServiceFaultException((FaultException)ex);

                throw new Exception("Unable to connect to DynamoHelperService.", ex);
            }
        }
        #endregion
    }
}
