using System.Linq;
using Connectivity.Core.Exceptions;
using Connectivity.Core.Objects;
using Connectivity.Core.Util;
using Connectivity.Server.Common.Admin;
using Connectivity.Server.Common.Currency;
using Connectivity.Server.Common.Util;
using Connectivity.Server.Common.Common;
using Connectivity.ClientShared.VaultManager;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// Provides wrappers and additions to ConfigServiceUtil for reading and writing console application info
    /// </summary>
    public static class ConfigService
    {
        #region Sections

        /// <summary>
        /// Log getters and setters share this section path, so what the log retention setter writes
        /// is what GetServerLog reads back.
        /// </summary>
        public const string ServerLogSection = "connectivity.server.common/logging";

        #endregion

        /// <summary>
        /// Encrypt some sensitive portions of the config file
        /// </summary>
        public static void EncryptSensitiveSections()
        {
            //Encrypt user accounts. ie: Encrypt system.web/identity section
            var sections = new[] { @"system.web/identity" };

            // The sections are encrypted only when the check says they are not yet encrypted, so
            // calling this again leaves an already protected file as it is.
            if (!ConfigServiceUtil.AreSectionsEncrypted(sections))
                ConfigServiceUtil.EncryptSections(sections, true);
        }

        /// <summary>
        /// Gets the server log information
        /// </summary>
        /// <param name="isDefault"></param>
        /// <returns></returns>
        public static Connectivity.Core.Objects.LogFile GetServerLog(bool isDefault = false)
        {
            // isDefault picks the shipped defaults instead of the user's current settings, which
            // lets the console offer a reset to defaults.
            var reader = new ConfigReader(isDefault ? ConfigReader.ConfigSource.Defaults : ConfigReader.ConfigSource.User);
            return ConfigServiceUtil.GetServerLog(reader, ServerLogSection);
        }

        public static ImpersonatingUser GetImpersonatingUser(bool isDefault = false)
        {
            var reader = new ConfigReader(isDefault ? ConfigReader.ConfigSource.Defaults : ConfigReader.ConfigSource.User);
            return ConfigServiceUtil.GetImpersonatingUser(reader);
        }

        /// <summary>
        /// Gets the PDM Server connection param
        /// </summary>
        /// <param name="isDefault"></param>
        /// <returns></returns>
        public static ConnectionParameter GetConnectionParam(bool isDefault = false)
        {
            var reader = new ConfigReader(isDefault ? ConfigReader.ConfigSource.Defaults : ConfigReader.ConfigSource.User);
            return ConfigServiceUtil.GetConnectionParameter(reader);
        }

        /// <summary>
        /// Sets server log retention information in config
        /// </summary>
        /// <param name="days"></param>
        public static void SetServerLogRetention(int days)
        {
            // The writer is disposed when the block ends, even if the call throws.
            using (var writer = new ConfigWriter())
            {
                ConfigServiceUtil.SetHowLongtoKeepLog(writer, ConfigService.ServerLogSection, days);
            }
        }

        /// <summary>
        /// Sets impersonation user
        /// </summary>
        /// <param name="imp"></param>
        public static void SetImpersonatingUser(ImpersonatingUser imp)
        {
            using (var writer = new ConfigWriter())
            {
                // Only active resource stores are passed, so permissions are granted on those
                // stores before the account is written to config.
                var stores = SiteService.GetResourceStores(true).Cast<IResourceStore>();
                SecurityUtil.GivePermissionsToImpersonator(imp, stores, new string[0]);
                // This runs after the permissions are granted; if granting throws, the
                // impersonating user is never saved.
                ConfigServiceUtil.SetImpersonatingUser(writer, imp);
            }
        }

        /// <summary>
        /// Sets PDM server connection param
        /// </summary>
        /// <param name="param"></param>
        public static void SetConnectionParam(ConnectionParameter param)
        {
            using (var writer = new ConfigWriter())
            {
                ConfigServiceUtil.SetConnectionParameter(writer, param);
            }
        }
    }
}
