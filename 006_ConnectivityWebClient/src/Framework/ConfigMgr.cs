using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

namespace Connectivity.WebClient.Framework
{
    /// <summary>
    /// The kinds of settings. User and System are the two levels settings are kept at; the other
    /// kinds are kept at one of them (see ConfigMgr).
    /// </summary>
    public enum ConfigType
    {
        Theme,
        StyleConfig,
        WebClient,
        User,
        System,
        ConfigModule,
        ColumnProperty,
        DefaultProperty
    }

    /// <summary>
    /// The web client's settings, kept by the vault server (through the request's connection) for
    /// a server host and vault: those of the connection, or the ones given. A setting is kept at
    /// one of two levels: User, what the administrator set (kinds User, ColumnProperty and
    /// ConfigModule), or System, the defaults (kinds System and DefaultProperty). The kinds Theme,
    /// StyleConfig and WebClient read the setting that applies: the User level's, else the System
    /// level's. The System level falls back to the site's shipped defaults, GetConfigPath()/Defaults/WebClient.xml.
    /// </summary>
    public class ConfigMgr
    {
        #region Members

        private const string UserLevel = "User";
        private const string SystemLevel = "System";

        private readonly string m_server;
        private string m_vault;
        private readonly bool m_ofConnection;
        private Connection m_connection;
        private string m_host;

        /// <summary>The settings kept for the host and vault, by level and name; loaded on first use.</summary>
        private Dictionary<string, string[]> m_settings;

        #endregion

        #region Constructors

        /// <summary>The settings of the server and vault of the request's connection.</summary>
        public ConfigMgr()
        {
            m_ofConnection = true;
        }

        public ConfigMgr(string server, string vault)
        {
            m_server = server;
            m_vault = vault ?? string.Empty;
        }

        #endregion

        #region Public Methods

        /// <summary>The host of a server name or address, in lower case: "http://Vault:80/" gives "vault".</summary>
        public string GetHostName(string server)
        {
            string host = (server ?? string.Empty).Trim();
            if (host.Contains("://"))
                host = new Uri(host).Host;
            else if (host.Contains(":") && !host.Contains("["))
                host = host.Substring(0, host.IndexOf(':'));
            return host.TrimEnd('/').ToLowerInvariant();
        }

        /// <summary>The setting's value (the first of a list); null when there is none.</summary>
        public string GetConfigNodeStringByNodeName(string nodeName, ConfigType type)
        {
            string[] values = Find(nodeName, type);
            return values == null ? null : values.FirstOrDefault();
        }

        public List<string> GetConfigNodeStringListByNodeName(string nodeName, ConfigType type)
        {
            string[] values = Find(nodeName, type);
            return values == null ? null : values.ToList();
        }

        public List<long> GetConfigNodeLongListByNodeName(string nodeName, ConfigType type)
        {
            List<string> values = GetConfigNodeStringListByNodeName(nodeName, type);
            return values == null ? null : values.Select(v => long.Parse(v, CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>Whether the setting that applies is "true".</summary>
        public bool NodeValueIsTrue(string nodeName)
        {
            return string.Equals(GetConfigNodeStringByNodeName(nodeName, ConfigType.WebClient), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Keeps the setting, replacing what it was.</summary>
        public void OverWrite(string nodeName, ConfigType type, string value)
        {
            Save(nodeName, type, new[] { value }, true);
        }

        public void OverWrite(string nodeName, ConfigType type, string[] values)
        {
            Save(nodeName, type, values, true);
        }

        public void OverWrite(string nodeName, ConfigType type, List<long> values)
        {
            Save(nodeName, type, values.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToArray(), true);
        }

        /// <summary>Keeps the setting when its level does not have it yet.</summary>
        public void Write(string nodeName, ConfigType type, List<long> values)
        {
            Save(nodeName, type, values.Select(v => v.ToString(CultureInfo.InvariantCulture)).ToArray(), false);
        }

        /// <summary>Removes the setting from its level, so the next level or the default applies again.</summary>
        public void DeleteNodeInXML(string nodeName, ConfigType type)
        {
            string level = KeptAt(type);
            if (!Settings.Remove(level + "/" + nodeName))
                return;
            m_connection.WebServiceManager.KnowledgeVaultService.DeleteClientSetting(m_host, m_vault, level, nodeName);
        }

        #endregion

        #region Private Methods

        /// <summary>The level the kind of setting is kept at; null for the kinds read from both.</summary>
        private static string LevelOf(ConfigType type)
        {
            switch (type)
            {
                case ConfigType.User:
                case ConfigType.ColumnProperty:
                case ConfigType.ConfigModule:
                    return UserLevel;
                case ConfigType.System:
                case ConfigType.DefaultProperty:
                    return SystemLevel;
                default:
                    return null;
            }
        }

        /// <summary>The level the kind of setting is written at: the kinds read from both levels write the User level.</summary>
        private static string KeptAt(ConfigType type)
        {
            return LevelOf(type) ?? UserLevel;
        }

        private string[] Find(string nodeName, ConfigType type)
        {
            string level = LevelOf(type);
            string[] values;
            if (level != SystemLevel && (Settings.TryGetValue(UserLevel + "/" + nodeName, out values) || level == UserLevel))
                return values;
            return Settings.TryGetValue(SystemLevel + "/" + nodeName, out values) ? values : Shipped(nodeName);
        }

        private void Save(string nodeName, ConfigType type, string[] values, bool replace)
        {
            string key = KeptAt(type) + "/" + nodeName;
            if (Settings.ContainsKey(key) && !replace)
                return;
            if (m_connection == null)
                throw new InvalidOperationException("The settings of the web client can be changed only when signed in to a vault.");
            m_connection.WebServiceManager.KnowledgeVaultService.SetClientSetting(m_host, m_vault, KeptAt(type), nodeName, values);
            Settings[key] = values;
        }

        /// <summary>The settings the server keeps for the host and vault; none without a connection.</summary>
        private Dictionary<string, string[]> Settings
        {
            get
            {
                if (m_settings == null)
                {
                    m_settings = new Dictionary<string, string[]>();
                    m_connection = new PSSecurityContext().LoadVdfConnection();
                    if (m_connection == null)
                        return m_settings;
                    m_host = GetHostName(m_ofConnection ? m_connection.Server : m_server);
                    if (m_ofConnection)
                        m_vault = m_connection.Vault;
                    foreach (var setting in m_connection.WebServiceManager.KnowledgeVaultService.GetClientSettings(m_host, m_vault))
                        m_settings[setting.Level + "/" + setting.Name] = setting.Values;
                }
                return m_settings;
            }
        }

        /// <summary>The site's shipped default of a setting; null when it has none.</summary>
        private static string[] Shipped(string nodeName)
        {
            string file = Path.Combine(GenericUtil.GetConfigPath(), "Defaults", "WebClient.xml");
            XElement node = File.Exists(file) ? XElement.Load(file).Elements("Node").FirstOrDefault(n => (string)n.Attribute("name") == nodeName) : null;
            if (node == null)
                return null;
            return node.HasElements ? node.Elements("Value").Select(v => v.Value).ToArray() : new[] { node.Value };
        }

        #endregion
    }
}
