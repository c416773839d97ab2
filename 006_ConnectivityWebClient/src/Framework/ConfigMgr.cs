using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Connectivity.WebClient.Framework
{
    /// <summary>The kinds of settings, each kept in a file of its own.</summary>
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
    /// The web client's settings: XML files (one per ConfigType) under GetConfigPath(), for all
    /// vaults or, made with a server and vault, under GetConfigPath()/host/vault. A setting missing
    /// there comes from the site's defaults in GetConfigPath()/Defaults.
    /// </summary>
    public class ConfigMgr
    {
        private static readonly object s_lock = new object();
        private readonly string m_folder;

        public ConfigMgr()
        {
            m_folder = GenericUtil.GetConfigPath();
        }

        public ConfigMgr(string server, string vault)
        {
            m_folder = Path.Combine(GenericUtil.GetConfigPath(), GetHostName(server), vault ?? string.Empty);
        }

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

        public string GetConfigNodeStringByNodeName(string nodeName, ConfigType type)
        {
            XElement node = Find(nodeName, type);
            return node == null ? null : (node.HasElements ? node.Elements("Value").Select(v => v.Value).FirstOrDefault() : node.Value);
        }

        public List<string> GetConfigNodeStringListByNodeName(string nodeName, ConfigType type)
        {
            XElement node = Find(nodeName, type);
            return node == null ? null : node.Elements("Value").Select(v => v.Value).ToList();
        }

        public List<long> GetConfigNodeLongListByNodeName(string nodeName, ConfigType type)
        {
            List<string> values = GetConfigNodeStringListByNodeName(nodeName, type);
            return values == null ? null : values.Select(v => long.Parse(v, CultureInfo.InvariantCulture)).ToList();
        }

        /// <summary>Whether the web client setting is "true".</summary>
        public bool NodeValueIsTrue(string nodeName)
        {
            return string.Equals(GetConfigNodeStringByNodeName(nodeName, ConfigType.WebClient), "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Writes the setting, replacing what it was.</summary>
        public void OverWrite(string nodeName, ConfigType type, string value)
        {
            Save(nodeName, type, new XElement("Node", new XAttribute("name", nodeName), value), true);
        }

        public void OverWrite(string nodeName, ConfigType type, string[] values)
        {
            Save(nodeName, type, ListNode(nodeName, values), true);
        }

        public void OverWrite(string nodeName, ConfigType type, List<long> values)
        {
            Save(nodeName, type, ListNode(nodeName, values.Select(v => v.ToString(CultureInfo.InvariantCulture))), true);
        }

        /// <summary>Writes the setting when these settings do not have it yet.</summary>
        public void Write(string nodeName, ConfigType type, List<long> values)
        {
            Save(nodeName, type, ListNode(nodeName, values.Select(v => v.ToString(CultureInfo.InvariantCulture))), false);
        }

        /// <summary>Removes the setting from these settings, so the default applies again.</summary>
        public void DeleteNodeInXML(string nodeName, ConfigType type)
        {
            lock (s_lock)
            {
                string file = FileOf(m_folder, type);
                XElement root = Load(file);
                if (root == null)
                    return;
                root.Elements("Node").Where(n => (string)n.Attribute("name") == nodeName).Remove();
                root.Save(file);
            }
        }

        private static XElement ListNode(string nodeName, IEnumerable<string> values)
        {
            return new XElement("Node", new XAttribute("name", nodeName), values.Select(v => new XElement("Value", v)));
        }

        private XElement Find(string nodeName, ConfigType type)
        {
            lock (s_lock)
            {
                foreach (string folder in new[] { m_folder, Path.Combine(GenericUtil.GetConfigPath(), "Defaults") })
                {
                    XElement root = Load(FileOf(folder, type));
                    XElement node = root == null ? null : root.Elements("Node").FirstOrDefault(n => (string)n.Attribute("name") == nodeName);
                    if (node != null)
                        return node;
                }
                return null;
            }
        }

        private void Save(string nodeName, ConfigType type, XElement node, bool replace)
        {
            lock (s_lock)
            {
                string file = FileOf(m_folder, type);
                XElement root = Load(file) ?? new XElement("Configuration");
                XElement existing = root.Elements("Node").FirstOrDefault(n => (string)n.Attribute("name") == nodeName);
                if (existing != null && !replace)
                    return;
                if (existing != null)
                    existing.Remove();
                root.Add(node);
                Directory.CreateDirectory(m_folder);
                root.Save(file);
            }
        }

        private static string FileOf(string folder, ConfigType type)
        {
            return Path.Combine(folder, type + ".xml");
        }

        private static XElement Load(string file)
        {
            return File.Exists(file) ? XElement.Load(file) : null;
        }
    }
}
