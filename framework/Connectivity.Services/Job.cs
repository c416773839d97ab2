using System.Collections.Generic;
using System.Linq;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Proxies.Utils;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Services.Job
{
    /// <summary>A job that makes the DWF view of a file version anew.</summary>
    public class DwfCreateJob
    {
        public const string DwfCreateJobType = "Connectivity.DWF.Create";

        public DwfCreateJob(string vault, long fileId, string name)
        {
            Params = new Dictionary<string, string>
            {
                { "VaultName", vault },
                { "FileVersionId", fileId.ToString() },
                { "FileName", name }
            };
            Description = "Update the view of " + name;
        }

        public string JobType
        {
            get { return DwfCreateJobType; }
        }

        public string Description { get; private set; }

        /// <summary>The job's parameters by name.</summary>
        public Dictionary<string, string> Params { get; private set; }
    }

    /// <summary>A named parameter of a job.</summary>
    public class JobParamInfo
    {
        public JobParamInfo(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    /// <summary>The server's queue of jobs for the job processors.</summary>
    public class JobQueue
    {
        private readonly CommonProxyInfo m_proxyInfo;

        public JobQueue(CommonProxyInfo proxyInfo)
        {
            m_proxyInfo = proxyInfo;
        }

        /// <summary>Adds a job with its parameters; the lower the priority number, the sooner it runs.</summary>
        public void AddJob(Connection connection, string jobType, List<JobParamInfo> parameters, string description, int priority)
        {
            WS.JobParam[] jobParams = parameters.Select(p => new WS.JobParam { Name = p.Name, Val = p.Value }).ToArray();
            connection.WebServiceManager.JobService.AddJob(jobType, description, jobParams, priority);
        }
    }

    public class JobQueueServices
    {
        private static readonly JobQueueServices s_instance = new JobQueueServices();

        public static JobQueueServices Instance
        {
            get { return s_instance; }
        }

        /// <summary>Whether the server takes jobs.</summary>
        public bool GetJobQueueEnabled(Connection connection)
        {
            return connection.WebServiceManager.JobService.GetJobQueueEnabled();
        }
    }
}
