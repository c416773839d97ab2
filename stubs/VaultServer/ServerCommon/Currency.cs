// Stand-in for the vault server's common library: the entities of its site service.
using System;

using Connectivity.Server.Proxies.SiteService;

namespace Connectivity.Server.Common.Currency
{
    /// <summary>Error numbers of the site service.</summary>
    public static class ErrorEnums
    {
        public const int KnowledgeVaultDoesNotExist = 1300;
        public const int UnknownVersion = 1301;
        public const int InsufficientFilePermissions = 1302;
        public const int MultisiteNotEnabled = 1303;
        public const int SiteNotFound = 1304;
        public const int NotAuthorized = 1305;
    }

    /// <summary>What a site's file-store code needs of a vault's store.</summary>
    public interface IResourceStore
    {
        string VaultName { get; }
        Guid VaultGuid { get; }
        string NTFSRoot { get; }
    }

    /// <summary>A vault's file store at a site.</summary>
    public class ResourceStore : IResourceStore
    {
        public string VaultName { get; set; }
        public long VaultId { get; set; }
        public Guid VaultGuid { get; set; }

        /// <summary>The folder that holds the vault's files at this site.</summary>
        public string NTFSRoot { get; set; }
        public long CreateUserId { get; set; }
        public DateTime CreateDate { get; set; }
        public bool FilestoreEnabled { get; set; }
        public bool IndexingEnabled { get; set; }
    }

    public class ResourceSummary
    {
        public long ResourcesSize { get; set; }
        public int ResourcesCount { get; set; }
    }

    /// <summary>The files of a vault at this site and at the other sites.</summary>
    public class ResourceSummaries
    {
        public string VaultName { get; set; }
        public ResourceSummary Onsite { get; set; }
        public ResourceSummary Offsite { get; set; }
    }

    /// <summary>A recurring event, such as a vault's replication, for a vault.</summary>
    public class EventSchedule
    {
        public EventSchedule(string eventName, Guid vaultGuid, TimeSpan timeOfDay, TimeSpan interval, DateTime start)
        {
            EventName = eventName;
            VaultGuid = vaultGuid;
            TimeOfDay = timeOfDay;
            Interval = interval;
            Start = start;
        }

        public string EventName { get; private set; }
        public Guid VaultGuid { get; private set; }
        public TimeSpan TimeOfDay { get; private set; }
        public TimeSpan Interval { get; private set; }
        public DateTime Start { get; private set; }
    }

    /// <summary>What the site service checks when a vault is enabled.</summary>
    public enum SiteValidation
    {
        None,
        ValidatePath
    }

    /// <summary>A site as the data server knows it.</summary>
    public class Site
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public int Port { get; set; }
        public bool SslRequired { get; set; }
        public string FullyQualifiedDomainName { get; set; }

        /// <summary>The data server the site is joined to.</summary>
        public string DataManagerUri { get; set; }
    }

    /// <summary>How a site-service call proves who makes it.</summary>
    public class Session
    {
        /// <summary>Calls on the channel carry the authorization until the scope is disposed.</summary>
        public static IDisposable CreateAuthorizationScope(SiteChannel channel, string authorization)
        {
            return new AuthorizationScope(channel, authorization);
        }

        private class AuthorizationScope : IDisposable
        {
            private readonly SiteChannel m_channel;
            private readonly string m_previous;

            public AuthorizationScope(SiteChannel channel, string authorization)
            {
                m_channel = channel;
                m_previous = channel.Authorization;
                channel.Authorization = authorization;
            }

            public void Dispose()
            {
                m_channel.Authorization = m_previous;
            }
        }
    }
}
