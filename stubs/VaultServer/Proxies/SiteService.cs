// Stand-in for the vault server's site service and its client proxies: how a file server joins
// the data server as a site and reads and changes its vaults' file stores there.
using System;
using System.IO;
using System.Linq;

using Connectivity.Core.Exceptions;
using Connectivity.Server.Common.Currency;
using VaultServer;

namespace Connectivity.Server.Proxies.SiteService
{
    /// <summary>The site service's operations.</summary>
    public interface SiteService
    {
        ResourceStore[] GetResourceStores(string siteName, bool activeOnly);
        ResourceSummaries[] GetResourceSummaries(string siteName, string[] vaultNames);
        void EnableVault(string siteName, Guid vaultGuid, string filestorePath, SiteValidation validation, EventSchedule[] schedules);
        void DisableVault(string siteName, Guid vaultGuid);
    }

    /// <summary>The connection of a client to the site service; it carries the call's authorization.</summary>
    public class SiteChannel
    {
        internal SiteChannel(string uri)
        {
            Uri = uri;
        }

        public string Uri { get; private set; }

        public string Authorization { get; internal set; }
    }

    /// <summary>A client of the site service at the data server given.</summary>
    public class SiteServiceClient : SiteService
    {
        private SiteChannel m_channel;

        public SiteChannel InnerChannel
        {
            get { return m_channel; }
        }

        internal void Open(string uri)
        {
            if (string.IsNullOrEmpty(uri))
                throw new EncodableException(ErrorEnums.SiteNotFound, "This server is not configured as a site of a data server.");
            string host = uri.Contains("://") ? new Uri(uri).Host : uri.Split(':')[0];
            if (!string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase) && host != "127.0.0.1"
                && !string.Equals(host, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                throw new System.Net.WebException("The remote name could not be resolved: '" + host + "'", System.Net.WebExceptionStatus.NameResolutionFailure);
            m_channel = new SiteChannel(uri);
        }

        /// <summary>
        /// Adds this machine's file server as a site; the channel must carry the ticket of an
        /// administrator.
        /// </summary>
        public Site AddSite(string siteName, int port, bool sslRequired, string fullyQualifiedDomainName, int utcOffsetInMinutes)
        {
            return VaultStore.Run(true, data =>
            {
                SessionRecord session = VaultStore.Authenticate(data, m_channel.Authorization);
                UserRecord user = data.User(session.UserId);
                if (user == null || !user.Permissions.Contains(VaultStore.AdministrationPermission))
                    throw new EncodableException(ErrorEnums.NotAuthorized, "Only an administrator can add a site.");
                SiteRecord site = data.Site(siteName);
                if (site == null)
                    data.Sites.Add(site = new SiteRecord { Id = data.NewId(), Name = siteName });
                site.Port = port;
                site.SslRequired = sslRequired;
                site.FullyQualifiedDomainName = fullyQualifiedDomainName;
                site.UtcOffsetInMinutes = utcOffsetInMinutes;
                return new Site { Id = site.Id, Name = site.Name, Port = port, SslRequired = sslRequired, FullyQualifiedDomainName = fullyQualifiedDomainName, DataManagerUri = m_channel.Uri };
            });
        }

        public ResourceStore[] GetResourceStores(string siteName, bool activeOnly)
        {
            return AtSite(siteName, false, data => data.Vaults.Where(v => !activeOnly || v.FilestoreEnabled).Select(v => new ResourceStore
            {
                VaultName = v.Name,
                VaultId = v.Id,
                VaultGuid = v.Guid,
                NTFSRoot = v.FileStorePath,
                CreateUserId = v.CreateUserId,
                CreateDate = v.CreateDate,
                FilestoreEnabled = v.FilestoreEnabled,
                IndexingEnabled = v.IndexingEnabled
            }).ToArray());
        }

        /// <summary>The files in each vault's store here; this server has no other site's files.</summary>
        public ResourceSummaries[] GetResourceSummaries(string siteName, string[] vaultNames)
        {
            return AtSite(siteName, false, data => vaultNames.Select(name =>
            {
                VaultRecord vault = data.Vault(name);
                if (vault == null)
                    throw new EncodableException(ErrorEnums.KnowledgeVaultDoesNotExist, "There is no vault named '" + name + "'.");
                var onsite = new ResourceSummary();
                if (Directory.Exists(vault.FileStorePath))
                {
                    // the sentinel that marks the folder as this vault's is not one of its files
                    foreach (FileInfo file in new DirectoryInfo(vault.FileStorePath).EnumerateFiles("*", SearchOption.AllDirectories)
                        .Where(f => f.Name != Connectivity.Server.Common.Admin.FilestoreValidation.SentinelFile))
                    {
                        onsite.ResourcesCount++;
                        onsite.ResourcesSize += file.Length;
                    }
                }
                return new ResourceSummaries { VaultName = name, Onsite = onsite, Offsite = new ResourceSummary() };
            }).ToArray());
        }

        public void EnableVault(string siteName, Guid vaultGuid, string filestorePath, SiteValidation validation, EventSchedule[] schedules)
        {
            AtSite(siteName, true, data =>
            {
                VaultRecord vault = VaultOf(data, vaultGuid);
                // without a path the vault keeps the store it had
                filestorePath = filestorePath ?? vault.FileStorePath;
                if (validation == SiteValidation.ValidatePath && !Directory.Exists(filestorePath))
                    throw new EncodableException(ErrorEnums.InsufficientFilePermissions, "The file store folder " + filestorePath + " cannot be reached.");
                vault.FileStorePath = filestorePath;
                vault.FilestoreEnabled = true;
                if (schedules != null)
                    vault.Schedules = schedules.Select(s => new ScheduleRecord { EventName = s.EventName, Start = s.Start, TimeOfDayTicks = s.TimeOfDay.Ticks, IntervalTicks = s.Interval.Ticks }).ToList();
                return true;
            });
        }

        public void DisableVault(string siteName, Guid vaultGuid)
        {
            AtSite(siteName, true, data => VaultOf(data, vaultGuid).FilestoreEnabled = false);
        }

        private static VaultRecord VaultOf(VaultData data, Guid vaultGuid)
        {
            VaultRecord vault = data.Vaults.FirstOrDefault(v => v.Guid == vaultGuid);
            if (vault == null)
                throw new EncodableException(ErrorEnums.KnowledgeVaultDoesNotExist, "The vault " + vaultGuid + " does not exist.");
            return vault;
        }

        /// <summary>A call made by a site: it must have joined the data server.</summary>
        private T AtSite<T>(string siteName, bool writes, Func<VaultData, T> call)
        {
            return VaultStore.Run(writes, data =>
            {
                if (data.Site(siteName) == null)
                    throw new EncodableException(ErrorEnums.SiteNotFound, "The site '" + siteName + "' is not a site of this data server.");
                return call(data);
            });
        }
    }
}

namespace Connectivity.Server.Proxies
{
    using Connectivity.Server.Proxies.SiteService;

    /// <summary>What a call through an accessor works with.</summary>
    public class ServiceContext<TService>
    {
        internal ServiceContext(TService service)
        {
            Service = service;
        }

        public TService Service { get; private set; }
    }

    /// <summary>Opens a client of a service at an address for each call.</summary>
    public class ServiceAccessor<TClient, TContract, TSession> : IDisposable
        where TClient : SiteServiceClient, TContract, new()
    {
        public void Execute(string uri, Action<ServiceContext<TClient>> call)
        {
            var client = new TClient();
            client.Open(uri);
            call(new ServiceContext<TClient>(client));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Calls the site service of the data server at an address.</summary>
    public class SiteAccessor
    {
        public void Execute(string uri, Action<ServiceContext<SiteService.SiteService>> call)
        {
            var client = new SiteServiceClient();
            client.Open(uri);
            call(new ServiceContext<SiteService.SiteService>(client));
        }
    }
}
