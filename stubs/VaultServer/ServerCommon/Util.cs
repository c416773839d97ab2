// Stand-in for the vault server's common library: the configuration of this machine's file
// server (its site, its web server) and the dictionary configuration section.
using System;
using System.Collections;
using System.Configuration;

using Connectivity.Server.Common.Currency;
using VaultServer;

namespace Connectivity.Server.Common.Util
{
    /// <summary>
    /// The data server this machine's file server is joined to as a site; kept with the server's
    /// store.
    /// </summary>
    public class LocalSiteConfiguration
    {
        public class DataManagerEndpoint
        {
            public string Uri { get; internal set; }
        }

        private LocalSiteConfiguration(LocalSiteRecord record)
        {
            IsConfigured = record != null && !string.IsNullOrEmpty(record.DataManagerUri);
            DataManager = new DataManagerEndpoint { Uri = record != null ? record.DataManagerUri : null };
            SiteName = record != null ? record.SiteName : null;
        }

        /// <summary>The configuration as it is now stored.</summary>
        public static LocalSiteConfiguration Instance
        {
            get { return VaultStore.Run(false, data => new LocalSiteConfiguration(data.LocalSite)); }
        }

        public bool IsConfigured { get; private set; }

        public DataManagerEndpoint DataManager { get; private set; }

        public string SiteName { get; private set; }

        /// <summary>Joins this file server to the site the data server returned.</summary>
        public static void Configure(Site site)
        {
            VaultStore.Run(true, data => data.LocalSite = new LocalSiteRecord { SiteName = site.Name, DataManagerUri = site.DataManagerUri });
        }
    }

    /// <summary>
    /// This machine's web server as a site: the section connectivity.server.common/webserver of the
    /// server's configuration, or this machine's name on port 80 without it.
    /// </summary>
    public class WebserverSection : ConfigurationSection
    {
        public const string SectionName = "connectivity.server.common/webserver";

        public static WebserverSection Instance()
        {
            var section = ServerConfiguration.Open().GetSection(SectionName) as WebserverSection;
            return section ?? new WebserverSection();
        }

        [ConfigurationProperty("siteName")]
        public string SiteName
        {
            get
            {
                string name = (string)this["siteName"];
                return string.IsNullOrEmpty(name) ? Environment.MachineName : name;
            }
        }

        [ConfigurationProperty("activePort", DefaultValue = 80)]
        public int ActivePort
        {
            get { return (int)this["activePort"]; }
        }

        [ConfigurationProperty("sslRequired", DefaultValue = false)]
        public bool sslRequired
        {
            get { return (bool)this["sslRequired"]; }
        }

        [ConfigurationProperty("fullyQualifiedDomainName")]
        public string fullyQualifiedDomainName
        {
            get
            {
                string name = (string)this["fullyQualifiedDomainName"];
                return string.IsNullOrEmpty(name) ? Environment.MachineName : name;
            }
        }
    }

    /// <summary>
    /// A configuration section of key/value entries (&lt;add key="…" value="…"/&gt;). It is also
    /// an IDictionary of its entries, so ConfigurationManager.GetSection callers can read it as
    /// one.
    /// </summary>
    public class DictionarySection : ConfigurationSection, IDictionary
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public KeyValueConfigurationCollection Entries
        {
            get { return (KeyValueConfigurationCollection)base[""]; }
        }

        public object this[object key]
        {
            get
            {
                KeyValueConfigurationElement entry = Entries[(string)key];
                return entry != null ? entry.Value : null;
            }
            set
            {
                Entries.Remove((string)key);
                Entries.Add((string)key, (string)value);
            }
        }

        public ICollection Keys
        {
            get { return Entries.AllKeys; }
        }

        public ICollection Values
        {
            get
            {
                var values = new ArrayList();
                foreach (KeyValueConfigurationElement entry in Entries)
                    values.Add(entry.Value);
                return values;
            }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        bool IDictionary.IsReadOnly
        {
            get { return false; }
        }

        public int Count
        {
            get { return Entries.Count; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public void Add(object key, object value)
        {
            Entries.Add((string)key, (string)value);
        }

        public void Clear()
        {
            Entries.Clear();
        }

        public bool Contains(object key)
        {
            return Entries[(string)key] != null;
        }

        public void Remove(object key)
        {
            Entries.Remove((string)key);
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            var entries = new Hashtable();
            foreach (KeyValueConfigurationElement entry in Entries)
                entries[entry.Key] = entry.Value;
            return entries.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void CopyTo(Array array, int index)
        {
            foreach (DictionaryEntry entry in (IEnumerable)this)
                array.SetValue(entry, index++);
        }
    }
}
