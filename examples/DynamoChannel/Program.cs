using System;

using Connectivity.DynamoHelperServiceProxy;

namespace DynamoChannel
{
    /// <summary>
    /// Part 002's example: reserves a Dynamo host channel for the length of a using block.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            try
            {
                using (var helper = new DynamoHostChannelHelper())
                {
                    Console.WriteLine("Reserved channel: " + helper.ChannelName);
                }
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                if (ex.InnerException != null)
                    Console.WriteLine(ex.InnerException.Message);
                return 1;
            }
        }
    }
}
