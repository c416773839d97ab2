// Stand-in for the vault server's common library: the file server's configuration file, kept
// beside the server's store, and what the console reads and writes in it.
using System;
using System.Configuration;
using System.IO;
using System.Web.Configuration;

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

    /// <summary>Opens the file server's configuration file, writing a new one when there is none.</summary>
    internal static class ServerConfiguration
    {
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
            if (!File.Exists(FilePath))
            {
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
            return ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = FilePath }, ConfigurationUserLevel.None);
        }

        /// <summary>Saves through a copy, so a failed save leaves the file as it was.</summary>
        public static void Save(Configuration configuration)
        {
            string temporary = FilePath + ".saving";
            configuration.SaveAs(temporary, ConfigurationSaveMode.Modified, true);
            File.Copy(temporary, FilePath, true);
            File.Delete(temporary);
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
        public ConfigWriter()
        {
            Configuration = ServerConfiguration.Open();
        }

        internal Configuration Configuration { get; private set; }

        public void Dispose()
        {
            ServerConfiguration.Save(Configuration);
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

        /// <summary>Protects the sections given with the data-protection provider and saves the file.</summary>
        public static void EncryptSections(string[] sections, bool save)
        {
            Configuration configuration = ServerConfiguration.Open();
            foreach (string name in sections)
            {
                ConfigurationSection section = configuration.GetSection(name);
                if (section == null || section.SectionInformation.IsProtected)
                    continue;
                section.SectionInformation.GetRawXml();
                section.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
            }
            if (save)
                ServerConfiguration.Save(configuration);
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
            var section = (DictionarySection)writer.Configuration.GetSection(sectionName);
            section["keepnumberdays"] = days.ToString();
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
            var identity = (IdentitySection)writer.Configuration.GetSection("system.web/identity");
            identity.Impersonate = !string.IsNullOrEmpty(user.UserName);
            identity.UserName = user.UserName ?? string.Empty;
            identity.Password = user.Password ?? string.Empty;
        }

        /// <summary>The execution timeout of system.web/httpRuntime.</summary>
        public static ConnectionParameter GetConnectionParameter(ConfigReader reader)
        {
            var runtime = reader.Configuration != null ? reader.Configuration.GetSection("system.web/httpRuntime") as HttpRuntimeSection : null;
            return new ConnectionParameter { ExecutionTimeout = runtime != null && runtime.ElementInformation.IsPresent ? runtime.ExecutionTimeout : DefaultExecutionTimeout };
        }

        public static void SetConnectionParameter(ConfigWriter writer, ConnectionParameter parameter)
        {
            var runtime = (HttpRuntimeSection)writer.Configuration.GetSection("system.web/httpRuntime");
            runtime.ExecutionTimeout = parameter.ExecutionTimeout;
        }
    }
}
