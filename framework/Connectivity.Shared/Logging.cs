using System;
using System.Diagnostics;

namespace Connectivity.Shared.Logging
{
    /// <summary>The client's log of errors it recovers from: the trace listeners of the program.</summary>
    public static class Logger
    {
        public static void LogError(Exception ex, string message)
        {
            Trace.TraceError(message + " " + ex);
        }
    }
}
