using System;

namespace Connectivity.Core.Util
{
    public delegate void OnProgressDelegate(Progress progress);

    /// <summary>How far a long task has come: Current of Total steps.</summary>
    public class Progress
    {
        public Progress(int current, int total)
        {
            Current = current;
            Total = total;
        }

        public int Current { get; set; }
        public int Total { get; set; }
    }

    /// <summary>Progress with a message about the current step.</summary>
    public class ProgressStateWithMsg : Progress
    {
        public ProgressStateWithMsg(int current, int total, string progressMsg)
            : base(current, total)
        {
            ProgressMsg = progressMsg;
        }

        public string ProgressMsg { get; set; }
    }

    public static class Utilities
    {
        /// <summary>This machine's offset from UTC now, in minutes.</summary>
        public static int GetUtcOffsetInMinutes()
        {
            return (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalMinutes;
        }
    }
}
