using System;

using Connectivity.DynamoHelperServiceProxy;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>Part 002: reserving a Dynamo host channel where no service can be reached.</summary>
    public class DynamoHelperServiceProxyTests
    {
        [Fact]
        public void ReservingAChannelFailsWithoutAReachableService()
        {
            // The helper reserves in its constructor; a failure must reach the caller rather than
            // leave a helper without a channel.
            var ex = Assert.ThrowsAny<Exception>(() => { using (new DynamoHostChannelHelper()) { } });
            Assert.False(string.IsNullOrEmpty(ex.Message));
        }
    }
}
