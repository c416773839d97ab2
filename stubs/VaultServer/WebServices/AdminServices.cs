// Stand-in for the vault server: its administration and vault services.
using System;
using System.Linq;

using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    public class AdminServiceBase : WebServiceBase<AdminSvc.SecurityHeader>
    {
        public AdminServiceBase() : base("AdminService.asmx") { }

        public UserInfo[] GetUserInfosByUserIds(long[] userIds)
        {
            return (UserInfo[])Invoke("GetUserInfosByUserIds", new object[] { userIds }, () => Call((data, session) =>
                new object[] { userIds.Select(id => data.User(id)).Where(u => u != null)
                    .Select(u => new UserInfo { User = new User { Id = u.Id, Name = u.Name } }).ToArray() }))[0];
        }
    }

    public partial class AdminService : AdminServiceBase
    {
        public Permission[] GetPermissionsByUserId(long userId)
        {
            return (Permission[])Invoke("GetPermissionsByUserId", new object[] { userId }, () => Call((data, session) =>
            {
                var user = data.User(userId);
                return new object[] { user == null ? new Permission[0] : user.Permissions.Select(p => new Permission { Id = p }).ToArray() };
            }))[0];
        }
    }

    public class FilestoreVaultService : WebServiceBase<FilestoreVaultSvc.SecurityHeader>
    {
        public FilestoreVaultService() : base("FilestoreVaultService.svc") { }

        /// <summary>Open to anonymous callers, so that a sign-in dialog can list the vaults.</summary>
        public KnowledgeVault[] GetAllKnowledgeVaults()
        {
            return (KnowledgeVault[])Invoke("GetAllKnowledgeVaults", new object[0], () => VaultServer.VaultStore.Run(false, data =>
                new object[] { data.Vaults.Select(v => new KnowledgeVault { Id = v.Id, Name = v.Name }).ToArray() }))[0];
        }
    }

    /// <summary>
    /// The vaults' service; here the settings the server keeps for its clients (the web client's),
    /// by the server host name and vault the client names and by level.
    /// </summary>
    public partial class KnowledgeVaultService : WebServiceBase<KnowledgeVaultSvc.SecurityHeader>
    {
        public KnowledgeVaultService() : base("KnowledgeVaultService.asmx") { }

        /// <summary>The client settings kept for a server host and vault, at every level.</summary>
        public ClientSetting[] GetClientSettings(string host, string vault)
        {
            return (ClientSetting[])Invoke("GetClientSettings", new object[] { host, vault }, () => Call((data, session) =>
                new object[] { data.ClientSettings.Where(s => IsOf(s, host, vault))
                    .Select(s => new ClientSetting { Level = s.Level, Name = s.Name, Values = s.Values.ToArray() }).ToArray() }))[0];
        }

        /// <summary>Keeps a client setting's values, in place of those it had.</summary>
        public void SetClientSetting(string host, string vault, string level, string name, string[] values)
        {
            Invoke("SetClientSetting", new object[] { host, vault, level, name, values }, () => Call((data, session) =>
            {
                data.ClientSettings.RemoveAll(s => IsOf(s, host, vault) && s.Level == level && s.Name == name);
                data.ClientSettings.Add(new ClientSettingRecord { Host = host, Vault = vault, Level = level, Name = name, Values = values.ToList() });
                return new object[] { null };
            }));
        }

        /// <summary>Forgets a client setting.</summary>
        public void DeleteClientSetting(string host, string vault, string level, string name)
        {
            Invoke("DeleteClientSetting", new object[] { host, vault, level, name }, () => Call((data, session) =>
            {
                data.ClientSettings.RemoveAll(s => IsOf(s, host, vault) && s.Level == level && s.Name == name);
                return new object[] { null };
            }));
        }

        private static bool IsOf(ClientSettingRecord setting, string host, string vault)
        {
            return string.Equals(setting.Host, host, StringComparison.OrdinalIgnoreCase) && string.Equals(setting.Vault, vault, StringComparison.OrdinalIgnoreCase);
        }
    }
    public class DocumentServiceExtensions : WebServiceBase<DocumentExSvc.SecurityHeader> { public DocumentServiceExtensions() : base("DocumentServiceExtensions.asmx") { } }
    public class BehaviorService : WebServiceBase<BehaviorSvc.SecurityHeader> { public BehaviorService() : base("BehaviorService.asmx") { } }
    public class ForumService : WebServiceBase<ForumSvc.SecurityHeader> { public ForumService() : base("ForumService.asmx") { } }
    /// <summary>The queue of jobs that job processors take from the server.</summary>
    public class JobService : WebServiceBase<JobSvc.SecurityHeader>
    {
        public JobService() : base("JobService.asmx") { }

        public bool GetJobQueueEnabled()
        {
            return (bool)Invoke("GetJobQueueEnabled", new object[0], () => Call((data, session) => new object[] { data.JobQueueEnabled }))[0];
        }

        /// <summary>Queues a job of the session's vault; the lower the priority number, the sooner it runs.</summary>
        public Job AddJob(string jobType, string description, JobParam[] paramArray, int priority)
        {
            return (Job)Invoke("AddJob", new object[] { jobType, description, paramArray, priority }, () => Call((data, session) =>
            {
                if (!data.JobQueueEnabled)
                    throw ServerFault.Create(ServerFault.JobQueueDisabled, "The job queue is disabled.");
                var job = new JobRecord
                {
                    Id = data.NewId(), VaultId = DocumentStore.VaultOf(data, session).Id, Type = jobType, Description = description,
                    Priority = priority, CreateUserId = session.UserId, CreateDate = DateTime.Now,
                    Params = (paramArray ?? new JobParam[0]).Select(p => new JobParamRecord { Name = p.Name, Value = p.Val }).ToList()
                };
                data.Jobs.Add(job);
                return new object[] { new Job { Id = job.Id, Typ = job.Type, Descr = job.Description, Priority = job.Priority } };
            }))[0];
        }
    }
    public partial class ReplicationService : WebServiceBase<ReplicationSvc.SecurityHeader> { public ReplicationService() : base("ReplicationService.asmx") { } }
}
