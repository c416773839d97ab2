// Stand-in for the vault server's common library: the file server's configuration file, kept
// beside the server's store, and what the console reads and writes in it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Web.Configuration;
using System.Xml;

using Connectivity.Core.Objects;
using Connectivity.Server.Common.Util;
using VaultServer;

namespace Connectivity.Server.Common
{
    /// <summary>The product's copyright years, for the about boxes.</summary>
    public static class TimeConfig
    {
        public const string CopyrightYears = "2026-2027";
    }

    /// <summary>
    /// The server's log: a file a day, named by the logging section of the server's configuration;
    /// files older than the days it keeps them are deleted when a day's file is started.
    /// </summary>
    public static class ServerLog
    {
        public static void Write(string line)
        {
            try
            {
                LogFile log = Common.ConfigServiceUtil.GetServerLog(new Common.ConfigReader(Common.ConfigReader.ConfigSource.User), "connectivity.server.common/logging");
                string file = log.BaseName + DateTime.Now.ToString(log.DateFormat, CultureInfo.InvariantCulture) + log.Extension;
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    if (log.KeepFor > 0)
                    {
                        foreach (string old in Directory.GetFiles(Path.GetDirectoryName(file), Path.GetFileName(log.BaseName) + "*" + log.Extension))
                        {
                            if (File.GetLastWriteTime(old) < DateTime.Today.AddDays(-log.KeepFor))
                                File.Delete(old);
                        }
                    }
                }
                File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " " + line + Environment.NewLine);
            }
            catch (Exception)
            {
                // the log must never stop the call it records
            }
        }
    }

    /// <summary>
    /// The file server's configuration file. It is read through the configuration API and changed
    /// as XML, since Mono's configuration writer drops or garbles sections such as
    /// system.web/identity; protected sections are encrypted with the RSA provider.
    /// </summary>
    internal static class ServerConfiguration
    {
        public const string ProtectionProvider = "RsaProtectedConfigurationProvider";

        static ServerConfiguration()
        {
            // Mono's XML encryption does not map the AES-256 URI that its RSA provider writes to an
            // algorithm, so it could not read back what it protected.
            CryptoConfig.AddAlgorithm(typeof(AesManaged), EncryptedXml.XmlEncAES256Url);
        }

        public static string FilePath
        {
            get { return Path.Combine(VaultStore.DataFolder, "web.config"); }
        }

        public static string DefaultLogBaseName
        {
            get { return Path.Combine(VaultStore.DataFolder, "Logs", "FilestoreServer"); }
        }

        public static Configuration Open()
        {
            EnsureFile();
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = FilePath }, ConfigurationUserLevel.None);
        }

        /// <summary>The file as XML, to change it.</summary>
        public static XmlDocument Load()
        {
            EnsureFile();
            var document = new XmlDocument { PreserveWhitespace = true };
            document.Load(FilePath);
            return document;
        }

        /// <summary>Saves through a copy, so a failed save leaves the file as it was.</summary>
        public static void Save(XmlDocument document)
        {
            string temporary = FilePath + ".saving";
            document.Save(temporary);
            File.Copy(temporary, FilePath, true);
            File.Delete(temporary);
        }

        /// <summary>The element of a section such as system.web/identity; created if create is set, else null when absent.</summary>
        public static XmlElement Section(XmlDocument document, string path, bool create)
        {
            XmlElement element = document.DocumentElement;
            foreach (string name in path.Split('/'))
            {
                XmlElement child = element[name];
                if (child == null)
                {
                    if (!create)
                        return null;
                    child = (XmlElement)element.AppendChild(document.CreateElement(name));
                }
                element = child;
            }
            return element;
        }

        public static bool IsProtected(XmlElement section)
        {
            return section.HasAttribute("configProtectionProvider");
        }

        /// <summary>Replaces the section's contents with their cipher text.</summary>
        public static void Protect(XmlElement section)
        {
            ProtectedConfigurationProvider provider = ProtectedConfiguration.Providers[ProtectionProvider];
            XmlNode encrypted = provider.Encrypt(section);
            section.RemoveAll();
            section.SetAttribute("configProtectionProvider", provider.Name);
            section.AppendChild(section.OwnerDocument.ImportNode(encrypted, true));
        }

        /// <summary>Puts the section's clear text back in place of its cipher text.</summary>
        public static void Unprotect(XmlElement section)
        {
            ProtectedConfigurationProvider provider = ProtectedConfiguration.Providers[section.GetAttribute("configProtectionProvider")];
            XmlNode clear = provider.Decrypt(section["EncryptedData"]);
            section.RemoveAll();
            foreach (XmlAttribute attribute in clear.Attributes)
                section.SetAttribute(attribute.Name, attribute.Value);
            foreach (XmlNode child in clear.ChildNodes)
                section.AppendChild(section.OwnerDocument.ImportNode(child, true));
        }

        private static void EnsureFile()
        {
            if (File.Exists(FilePath))
                return;
            string assembly = typeof(ServerConfiguration).Assembly.GetName().Name;
            File.WriteAllText(FilePath,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<configuration>\n  <configSections>\n" +
                "    <sectionGroup name=\"connectivity.server.common\">\n" +
                "      <section name=\"logging\" type=\"" + typeof(DictionarySection).FullName + ", " + assembly + "\" />\n" +
                "      <section name=\"webserver\" type=\"" + typeof(WebserverSection).FullName + ", " + assembly + "\" />\n" +
                "    </sectionGroup>\n  </configSections>\n  <connectivity.server.common>\n    <logging>\n" +
                "      <add key=\"basefilename\" value=\"" + DefaultLogBaseName + "\" />\n" +
                "      <add key=\"dateformat\" value=\"-yyyyMMdd\" />\n" +
                "      <add key=\"logfileextension\" value=\".log\" />\n" +
                "      <add key=\"keepnumberdays\" value=\"-1\" />\n" +
                "    </logging>\n  </connectivity.server.common>\n</configuration>\n");
        }
    }
}

namespace Connectivity.Server.Common.Common
{
    /// <summary>Reads the file server's settings as configured, or their shipped defaults.</summary>
    public class ConfigReader
    {
        public enum ConfigSource
        {
            Defaults,
            User
        }

        public ConfigReader(ConfigSource source)
        {
            Source = source;
            if (source == ConfigSource.User)
                Configuration = ServerConfiguration.Open();
        }

        public ConfigSource Source { get; private set; }

        /// <summary>The configuration file; null for the defaults.</summary>
        internal Configuration Configuration { get; private set; }
    }

    /// <summary>Changes the file server's settings; they are saved when it is disposed.</summary>
    public class ConfigWriter : IDisposable
    {
        private readonly XmlDocument m_document = ServerConfiguration.Load();
        private readonly List<XmlElement> m_protected = new List<XmlElement>();

        /// <summary>The section's element to change, in clear text until the writer is disposed.</summary>
        internal XmlElement Edit(string path)
        {
            XmlElement section = ServerConfiguration.Section(m_document, path, true);
            if (ServerConfiguration.IsProtected(section))
            {
                ServerConfiguration.Unprotect(section);
                m_protected.Add(section);
            }
            return section;
        }

        public void Dispose()
        {
            foreach (XmlElement section in m_protected)
                ServerConfiguration.Protect(section);
            ServerConfiguration.Save(m_document);
        }
    }

    public static class ConfigServiceUtil
    {
        private static readonly TimeSpan DefaultExecutionTimeout = TimeSpan.FromSeconds(110);

        /// <summary>
        /// Whether the sections given hold nothing readable: each is protected, or absent from the
        /// file and so holds nothing to protect.
        /// </summary>
        public static bool AreSectionsEncrypted(string[] sections)
        {
            Configuration configuration = ServerConfiguration.Open();
            foreach (string name in sections)
            {
                ConfigurationSection section = configuration.GetSection(name);
                if (section != null && section.ElementInformation.IsPresent && !section.SectionInformation.IsProtected)
                    return false;
            }
            return true;
        }

        /// <summary>Protects the sections given that the file holds with the RSA provider, and saves the file.</summary>
        public static void EncryptSections(string[] sections, bool save)
        {
            XmlDocument document = ServerConfiguration.Load();
            foreach (string name in sections)
            {
                XmlElement section = ServerConfiguration.Section(document, name, false);
                if (section != null && !ServerConfiguration.IsProtected(section))
                    ServerConfiguration.Protect(section);
            }
            if (save)
                ServerConfiguration.Save(document);
        }

        public static LogFile GetServerLog(ConfigReader reader, string sectionName)
        {
            var log = new LogFile { BaseName = ServerConfiguration.DefaultLogBaseName, DateFormat = "-yyyyMMdd", Extension = ".log", KeepFor = -1 };
            DictionarySection section = reader.Configuration != null ? reader.Configuration.GetSection(sectionName) as DictionarySection : null;
            if (section == null)
                return log;
            log.BaseName = (string)section["basefilename"] ?? log.BaseName;
            log.DateFormat = (string)section["dateformat"] ?? log.DateFormat;
            log.Extension = (string)section["logfileextension"] ?? log.Extension;
            int keepFor;
            if (int.TryParse((string)section["keepnumberdays"], out keepFor))
                log.KeepFor = keepFor;
            return log;
        }

        public static void SetHowLongtoKeepLog(ConfigWriter writer, string sectionName, int days)
        {
            XmlElement section = writer.Edit(sectionName);
            var entry = (XmlElement)section.SelectSingleNode("add[@key='keepnumberdays']");
            if (entry == null)
            {
                entry = (XmlElement)section.AppendChild(section.OwnerDocument.CreateElement("add"));
                entry.SetAttribute("key", "keepnumberdays");
            }
            entry.SetAttribute("value", days.ToString());
        }

        /// <summary>The account of system.web/identity; empty names when there is none.</summary>
        public static ImpersonatingUser GetImpersonatingUser(ConfigReader reader)
        {
            var identity = reader.Configuration != null ? reader.Configuration.GetSection("system.web/identity") as IdentitySection : null;
            if (identity == null || !identity.Impersonate)
                return new ImpersonatingUser(string.Empty, string.Empty);
            return new ImpersonatingUser(identity.UserName, identity.Password);
        }

        public static void SetImpersonatingUser(ConfigWriter writer, ImpersonatingUser user)
        {
            XmlElement identity = writer.Edit("system.web/identity");
            identity.SetAttribute("impersonate", string.IsNullOrEmpty(user.UserName) ? "false" : "true");
            identity.SetAttribute("userName", user.UserName ?? string.Empty);
            identity.SetAttribute("password", user.Password ?? string.Empty);
        }

        /// <summary>The execution timeout of system.web/httpRuntime.</summary>
        public static ConnectionParameter GetConnectionParameter(ConfigReader reader)
        {
            var runtime = reader.Configuration != null ? reader.Configuration.GetSection("system.web/httpRuntime") as HttpRuntimeSection : null;
            return new ConnectionParameter { ExecutionTimeout = runtime != null && runtime.ElementInformation.IsPresent ? runtime.ExecutionTimeout : DefaultExecutionTimeout };
        }

        public static void SetConnectionParameter(ConfigWriter writer, ConnectionParameter parameter)
        {
            // the timeout is written in seconds, as the configuration reads it
            writer.Edit("system.web/httpRuntime").SetAttribute("executionTimeout", ((int)parameter.ExecutionTimeout.TotalSeconds).ToString());
        }
    }
}
