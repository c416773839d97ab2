/*
 * Reserves a Dynamo host channel through Service when constructed, passing false for
 * immediateOrFail, and releases it in Dispose, so a using block bounds the reservation.
 */
using System;

namespace Connectivity.DynamoHelperServiceProxy
{
    public class DynamoHostChannelHelper : IDisposable
    {
        #region Properties
        public string ChannelName { get; private set; }
        #endregion

        public DynamoHostChannelHelper()
        {
            ChannelName = Service.ReserveDynamoHostChannel(false);
        }

        public void Dispose()
        {
            // A null name from the service is never released.
            if (ChannelName != null)
                Service.ReleaseDynamoHostChannel(ChannelName);

            GC.SuppressFinalize(this);
        }
    }
}
