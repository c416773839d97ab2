// Stand-in for the vault server: the entities its web services return.
namespace Autodesk.Connectivity.WebServices
{
    public class User
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    public class UserInfo
    {
        public User User { get; set; }
    }

    public class Permission
    {
        public long Id { get; set; }
    }

    public class Session
    {
        /// <summary>The token that authorizes calls of the server's other services.</summary>
        public string Authorization { get; set; }
        public User User { get; set; }
    }

    public class KnowledgeVault
    {
        public long Id { get; set; }
        public string Name { get; set; }
    }

    /// <summary>The servers that hold a site's data and its files.</summary>
    public class ServerIdentities
    {
        public string DataServer { get; set; }
        public string FileServer { get; set; }
    }

    /// <summary>A job of the server's queue.</summary>
    public class Job
    {
        public long Id { get; set; }
        public string Typ { get; set; }
        public string Descr { get; set; }
        public int Priority { get; set; }
    }

    /// <summary>A named parameter of a job.</summary>
    public class JobParam
    {
        public string Name { get; set; }
        public string Val { get; set; }
    }

    /// <summary>A setting the server keeps for a client, at its level (User or System).</summary>
    public class ClientSetting
    {
        public string Level { get; set; }
        public string Name { get; set; }
        public string[] Values { get; set; }
    }

    /// <summary>Who takes the licence for a sign-in.</summary>
    public enum LicensingAgent
    {
        Client
    }
}
