using System;

namespace Connectivity.Core.Objects
{
    /// <summary>How a server log is named and how long its files are kept.</summary>
    public class LogFile
    {
        public string BaseName { get; set; }
        public string DateFormat { get; set; }
        public string Extension { get; set; }

        /// <summary>Days a log file is kept; -1 keeps them all.</summary>
        public int KeepFor { get; set; }
    }

    /// <summary>The Windows account the file server works as on the file store.</summary>
    public class ImpersonatingUser
    {
        public ImpersonatingUser()
        {
        }

        public ImpersonatingUser(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
    }

    /// <summary>The server's connection settings.</summary>
    public class ConnectionParameter
    {
        public TimeSpan ExecutionTimeout { get; set; }
    }
}
