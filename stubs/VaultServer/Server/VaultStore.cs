// Stand-in for the vault server: the store behind every web service of this assembly. It is one
// in-memory model, read from and written back to one XML file after each change, so that every
// program on this machine (the console, the explorer, the web client) sees the same vault.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace VaultServer
{
    /// <summary>
    /// The store's contents as they are written to the data file.
    /// </summary>
    [XmlRoot("VaultServer")]
    public partial class VaultData
    {
        public long NextId = 1;
        public List<UserRecord> Users = new List<UserRecord>();
        public List<VaultRecord> Vaults = new List<VaultRecord>();
        public List<FolderRecord> Folders = new List<FolderRecord>();
        public List<SessionRecord> Sessions = new List<SessionRecord>();
        public List<SiteRecord> Sites = new List<SiteRecord>();
        public List<PropertyDefRecord> PropertyDefinitions = new List<PropertyDefRecord>();
        public List<CategoryRecord> Categories = new List<CategoryRecord>();
        public List<LifeCycleStateRecord> LifeCycleStates = new List<LifeCycleStateRecord>();
        public List<FileMasterRecord> FileMasters = new List<FileMasterRecord>();
        public List<FileVersionRecord> FileVersions = new List<FileVersionRecord>();

        public List<JobRecord> Jobs = new List<JobRecord>();
        public List<ItemRecord> Items = new List<ItemRecord>();
        public List<ItemLifeCycleStateRecord> ItemLifeCycleStates = new List<ItemLifeCycleStateRecord>();
        public List<PropConstraintRecord> PropConstraints = new List<PropConstraintRecord>();
        public List<WatermarkRecord> Watermarks = new List<WatermarkRecord>();
        public List<ChangeOrderRecord> ChangeOrders = new List<ChangeOrderRecord>();
        public List<WorkgroupRecord> Workgroups = new List<WorkgroupRecord>();
        public List<OwnershipRecord> Ownerships = new List<OwnershipRecord>();
        public List<UnitRecord> Units = new List<UnitRecord>();
        public List<RevisionSchemeRecord> RevisionSchemes = new List<RevisionSchemeRecord>();
        public List<TransitionActionRecord> TransitionActions = new List<TransitionActionRecord>();

        /// <summary>Whether only the users the list allows may change items in the released and obsolete states.</summary>
        public bool UseItemStateAcl;
        public List<StateAclEntryRecord> ItemStateAcl = new List<StateAclEntryRecord>();

        /// <summary>Whether a design file may be linked to one item only.</summary>
        public bool RestrictAssignDesignFiles;

        /// <summary>Whether the DWFs of items' files show their lifecycle state's watermark.</summary>
        public bool WatermarkingEnabled;

        /// <summary>The message queues of the link to an ERP system; null while none is set.</summary>
        public MsmqSettingsRecord MsmqSettings;

        /// <summary>The number the item numbering gives next.</summary>
        public long NextItemNumber = 100001;

        /// <summary>Whether the clients offer items and change orders, and whether a client may override that.</summary>
        public bool ItemEnabled = true;
        public bool ItemOverride;
        public bool ChangeOrderEnabled = true;
        public bool ChangeOrderOverride;

        /// <summary>The settings the server keeps for its clients.</summary>
        public List<ClientSettingRecord> ClientSettings = new List<ClientSettingRecord>();

        /// <summary>Whether the server takes jobs for its job processors.</summary>
        public bool JobQueueEnabled = true;

        /// <summary>The least length of a password, by the server's password policy; 0 for none.</summary>
        public int MinimumPasswordLength;

        /// <summary>The data server this machine's file server is joined to, once it is.</summary>
        public LocalSiteRecord LocalSite;

        public long NewId()
        {
            return NextId++;
        }

        public UserRecord User(long id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public VaultRecord Vault(string name)
        {
            return Vaults.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public SiteRecord Site(string name)
        {
            return Sites.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class UserRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string PasswordSalt;
        [XmlAttribute] public string PasswordHash;
        [XmlAttribute] public bool IsActive = true;
        public List<long> Permissions = new List<long>();

        public void SetPassword(string password)
        {
            PasswordSalt = Guid.NewGuid().ToString("N");
            PasswordHash = Hash(PasswordSalt, password);
        }

        public bool CheckPassword(string password)
        {
            return PasswordHash == Hash(PasswordSalt, password ?? string.Empty);
        }

        private static string Hash(string salt, string password)
        {
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
        }
    }

    public class VaultRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public Guid Guid;
        [XmlAttribute] public string FileStorePath;
        [XmlAttribute] public long RootFolderId;
        [XmlAttribute] public long CreateUserId;
        [XmlAttribute] public DateTime CreateDate;
        [XmlAttribute] public bool FilestoreEnabled = true;
        [XmlAttribute] public bool IndexingEnabled = true;
        public List<ScheduleRecord> Schedules = new List<ScheduleRecord>();
    }

    public class ScheduleRecord
    {
        [XmlAttribute] public string EventName;
        [XmlAttribute] public DateTime Start;
        [XmlAttribute] public long TimeOfDayTicks;
        [XmlAttribute] public long IntervalTicks;
    }

    public class SiteRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public int Port;
        [XmlAttribute] public bool SslRequired;
        [XmlAttribute] public string FullyQualifiedDomainName;
        [XmlAttribute] public int UtcOffsetInMinutes;
    }

    public class LocalSiteRecord
    {
        [XmlAttribute] public string SiteName;
        [XmlAttribute] public string DataManagerUri;
    }

    public class FolderRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long VaultId;
        [XmlAttribute] public long ParentId;
        [XmlAttribute] public string Name;
    }

    public class JobRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long VaultId;
        [XmlAttribute] public string Type;
        [XmlAttribute] public string Description;
        [XmlAttribute] public int Priority;
        [XmlAttribute] public long CreateUserId;
        [XmlAttribute] public DateTime CreateDate;
        public List<JobParamRecord> Params = new List<JobParamRecord>();
    }

    public class JobParamRecord
    {
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Value;
    }

    /// <summary>A setting of a client for a server host and vault, at a level (User or System).</summary>
    public class ClientSettingRecord
    {
        [XmlAttribute] public string Host;
        [XmlAttribute] public string Vault;
        [XmlAttribute] public string Level;
        [XmlAttribute] public string Name;
        public List<string> Values = new List<string>();
    }

    public class SessionRecord
    {
        [XmlAttribute] public string Ticket;
        [XmlAttribute] public long UserId;
        [XmlAttribute] public long VaultId;
        [XmlAttribute] public bool ReadOnly;
        [XmlAttribute] public DateTime LastUsed;
    }

    /// <summary>
    /// Opens the data file for the length of one call, so that programs sharing it take turns.
    /// </summary>
    internal static class VaultStore
    {
        /// <summary>The administration permission; the console requires it.</summary>
        public const long AdministrationPermission = 46;

        /// <summary>The permission to see items, which a fresh server's administrator has too.</summary>
        public const long ItemReadPermission = 81;

        /// <summary>A ticket not used for this long is expired.</summary>
        private static readonly TimeSpan SessionTimeout = TimeSpan.FromHours(8);

        private static readonly object s_lock = new object();
        private static readonly XmlSerializer s_serializer = new XmlSerializer(typeof(VaultData));

        public static string DataFile
        {
            get
            {
                string path = ConfigurationManager.AppSettings["VaultServerDataFile"];
                if (string.IsNullOrEmpty(path))
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VaultServer", "VaultServer.xml");
                return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
            }
        }

        /// <summary>The folder of the data file, where the server keeps its other files.</summary>
        public static string DataFolder
        {
            get
            {
                string folder = Path.GetDirectoryName(DataFile);
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        /// <summary>
        /// Runs one call against the store; what the call changed is written back when writes is
        /// set.
        /// </summary>
        public static T Run<T>(bool writes, Func<VaultData, T> call)
        {
            string path = DataFile;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            lock (s_lock)
            {
                using (FileStream file = OpenExclusive(path))
                {
                    VaultData data = file.Length == 0 ? NewServer(path) : (VaultData)s_serializer.Deserialize(file);
                    bool upgraded = DocumentStore.EnsureBaseDefinitions(data) | ItemStore.EnsureItemDefinitions(data) | ItemAdminStore.EnsureItemAdministration(data);
                    T result = call(data);
                    if (writes || upgraded || file.Length == 0)
                    {
                        file.SetLength(0);
                        s_serializer.Serialize(file, data);
                    }
                    return result;
                }
            }
        }

        private static FileStream OpenExclusive(string path)
        {
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                }
                catch (IOException) when (attempt < 200)
                {
                    // another program is in a call; wait for it
                    Thread.Sleep(25);
                }
            }
        }

        /// <summary>
        /// What a freshly installed server holds: the administrator with an empty password and
        /// one vault whose file store is a folder beside the data file.
        /// </summary>
        private static VaultData NewServer(string path)
        {
            var data = new VaultData();
            var admin = new UserRecord { Id = data.NewId(), Name = "Administrator" };
            admin.SetPassword(string.Empty);
            admin.Permissions.Add(AdministrationPermission);
            admin.Permissions.Add(ItemReadPermission);
            data.Users.Add(admin);
            AddVault(data, "Vault", Path.Combine(Path.GetDirectoryName(path), "FileStore"));
            return data;
        }

        public static VaultRecord AddVault(VaultData data, string name, string fileStoreRoot)
        {
            var vault = new VaultRecord { Id = data.NewId(), Name = name, Guid = Guid.NewGuid(), CreateUserId = data.Users[0].Id, CreateDate = DateTime.Now };
            vault.FileStorePath = Path.Combine(fileStoreRoot, name);
            Directory.CreateDirectory(vault.FileStorePath);
            var root = new FolderRecord { Id = data.NewId(), VaultId = vault.Id, Name = "$" };
            vault.RootFolderId = root.Id;
            data.Vaults.Add(vault);
            data.Folders.Add(root);
            return vault;
        }

        /// <summary>
        /// The session of a ticket; an unknown or expired ticket is refused with error 300.
        /// </summary>
        public static SessionRecord Authenticate(VaultData data, string ticket)
        {
            DateTime now = DateTime.UtcNow;
            data.Sessions.RemoveAll(s => now - s.LastUsed > SessionTimeout);
            SessionRecord session = data.Sessions.FirstOrDefault(s => s.Ticket == ticket);
            if (session == null)
                throw ServerFault.Create(ServerFault.InvalidTicket, "The session has expired or its ticket is not valid.");
            session.LastUsed = now;
            return session;
        }

        public static SessionRecord OpenSession(VaultData data, UserRecord user, string vaultName, bool readOnly)
        {
            long vaultId = 0;
            if (!string.IsNullOrEmpty(vaultName))
            {
                VaultRecord vault = data.Vault(vaultName);
                if (vault == null)
                    throw ServerFault.Create(ServerFault.UnknownVault, "There is no vault named '" + vaultName + "'.");
                vaultId = vault.Id;
            }
            var session = new SessionRecord { Ticket = Guid.NewGuid().ToString(), UserId = user.Id, VaultId = vaultId, ReadOnly = readOnly, LastUsed = DateTime.UtcNow };
            data.Sessions.Add(session);
            return session;
        }

        /// <summary>Refuses with the message given a session whose user is not an administrator.</summary>
        public static void CheckAdministrator(VaultData data, SessionRecord session, string message)
        {
            UserRecord user = data.User(session.UserId);
            if (user == null || !user.Permissions.Contains(AdministrationPermission))
                throw ServerFault.Create(ServerFault.NotPermitted, message);
        }
    }
}
