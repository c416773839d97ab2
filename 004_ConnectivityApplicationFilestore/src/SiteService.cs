/*
 * Forwards site and vault requests to the data management server's site service, reusing one
 * SiteAccessor aimed at the URI held in LocalSiteConfiguration and passing the site name from
 * WebserverSection. AddCurrentSite is the exception: it opens its own accessor on the server it is
 * given and registers this web server using the caller's session authorization. The returned site
 * then goes to LocalSiteConfiguration. After that it polls TestCurrentSite until the new site is
 * visible or the replication timeout runs out. The other methods depend on that configuration
 * being present.
 */
using System;
using System.Configuration;
using System.ServiceModel;
using System.Threading;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Core.Util;
using Connectivity.Server.Common.Currency;
using Connectivity.Server.Common.Util;
using Connectivity.Server.Proxies;
using Connectivity.Server.Proxies.SiteService;
using Connectivity.Core.Exceptions;
using SiteServiceContract = Connectivity.Server.Proxies.SiteService.SiteService;

namespace Connectivity.Application.FilestoreConsole
{
    public static class SiteService
    {
        private static readonly SiteAccessor _accessor = new SiteAccessor();
        /// <summary>
        /// The setting is read once, when the type initializes. Without the app setting the wait is
        /// one minute ("0:01:0"). A value TimeSpan.Parse rejects makes the type initializer fail.
        /// </summary>
        private static readonly TimeSpan ReplicatedDataWaitTimeout = TimeSpan.Parse(ConfigurationManager.AppSettings["ReplicatedDataWaitTimeout"] ?? "0:01:0");
        private static void WaitForReplication(Func<bool> isDataReplicated)
        {
            // The probe runs before any sleep, so data that is already there returns at once. With
            // the one-minute default there are about 60 one-second attempts. A zero timeout skips
            // the loop and throws straight away.
            DateTime endtime = DateTime.Now + ReplicatedDataWaitTimeout;

            while (endtime > DateTime.Now)
            {
                if (isDataReplicated())
                    return;

                Thread.Sleep(1000);
            }

            throw new ApplicationException(Strings.dataNotReplicating);
        }

        public static ResourceStore[] GetResourceStores(bool activeonly)
        {
            ResourceStore[] retVal = null;
            // Execute takes a callback rather than returning a value, so the result is captured in
            // the local and returned afterwards.
            _accessor.Execute(LocalSiteConfiguration.Instance.DataManager.Uri, ctx =>
            {
                retVal = ctx.Service.GetResourceStores(WebserverSection.Instance().SiteName, activeonly);
            });
            return retVal;
        }

        public static ResourceSummaries[] GetResourceSummaries(string[] vaultnames)
        {
            ResourceSummaries[] retVal = null;
            _accessor.Execute(LocalSiteConfiguration.Instance.DataManager.Uri, ctx =>
            {
                retVal = ctx.Service.GetResourceSummaries(WebserverSection.Instance().SiteName, vaultnames);
            });
            return retVal;
        }


        /// <summary>
        /// Does no work of its own; success or failure of the Execute call is the result.
        /// AddCurrentSite uses it as its replication probe.
        /// </summary>
        public static void TestCurrentSite()
        {
            _accessor.Execute(LocalSiteConfiguration.Instance.DataManager.Uri, ctx =>
            {
                return; //This call will throw exception if the site does not match
            });
        }

        /// <summary>
        /// Add the site and wait for it to replicate
        /// </summary>
        public static void AddCurrentSite(string dataManagementServer, Autodesk.Connectivity.WebServices.Session session)
        {
            try
            {
                using (var accessor = new ServiceAccessor<SiteServiceClient, SiteServiceContract, Connectivity.Server.Common.Currency.Session>())
                {
                    accessor.Execute(dataManagementServer, ctx =>
                    {
                        AddSite(ctx.Service, session);
                    });
                }
            }
            catch (EncodableException e)
            {
                // The code is converted to an int to compare it with
                // ErrorEnums.MultisiteNotEnabled. That case becomes an ApplicationException with a
                // readable message, and any other code is rethrown with its original stack.
                if (Convert.ToInt32(e.Code) == ErrorEnums.MultisiteNotEnabled)
                    throw new ApplicationException(Strings.multisiteNotEnabled);

                throw;//something else went wrong
            }

            // Runs only after AddSite succeeded. Any exception from the probe counts as not yet
            // replicated, and only the timeout ends the wait with an error.
            WaitForReplication(() =>
            {
                try
                {
                    TestCurrentSite();
                    return true;
                }
                catch
                {
                    return false;
                }
            });

        }

        private static void AddSite(SiteServiceClient service, Autodesk.Connectivity.WebServices.Session proxySession)
        {
            var ws = WebserverSection.Instance();

            //must use a session token to authenticate
            using (Connectivity.Server.Common.Currency.Session.CreateAuthorizationScope(service.InnerChannel, proxySession.Authorization))
            {
                var site = service.AddSite(
                    ws.SiteName,
                    ws.ActivePort,
                    ws.sslRequired,
                    ws.fullyQualifiedDomainName,
                    Utilities.GetUtcOffsetInMinutes());

                // The server's returned site is stored locally while the authorization scope is
                // still open. Later calls read their data manager URI from
                // LocalSiteConfiguration.Instance.
                LocalSiteConfiguration.Configure(site);
            }
        }

        /// <summary>
        /// Enables the vault for this site by its GUID, passing the filestore path, validation data
        /// and first schedule unchanged to the server.
        /// </summary>
        public static void EnableVault(Guid vaultguid, string filestorePath, SiteValidation validation, EventSchedule[] initialSchedule)
        {
            _accessor.Execute(LocalSiteConfiguration.Instance.DataManager.Uri, ctx =>
            {
                ctx.Service.EnableVault(
                    WebserverSection.Instance().SiteName,
                    vaultguid,
                    filestorePath,
                    validation,
                    initialSchedule);
            });
        }

        /// <summary>
        /// Disables the vault for this site only, identified by the same site name and vault GUID
        /// that EnableVault uses.
        /// </summary>
        public static void DisableVault(Guid vaultguid)
        {
            _accessor.Execute(LocalSiteConfiguration.Instance.DataManager.Uri, ctx =>
            {
                ctx.Service.DisableVault(
                    WebserverSection.Instance().SiteName,
                    vaultguid
                    );
            });
        }
    }
}
