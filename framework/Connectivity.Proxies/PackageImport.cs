using Autodesk.Connectivity.WebServices;
using Connectivity.Application.VaultBase;
using Connectivity.Proxies.Utils;

namespace Connectivity.Proxies.Package
{
    /// <summary>The package service's calls, made for the user and session of a security context: here those of importing.</summary>
    public static partial class PackageServiceMethods
    {
        /// <summary>Throws the server's refusal when the context's user may not import.</summary>
        public static void CheckImportPermissions(SecurityContext context)
        {
            ImportProxy(context).CheckImportPermissions();
        }

        /// <summary>The import jobs the ERP system has sent, waiting in its message queue.</summary>
        public static ImportJob[] GetImportJobs(SecurityContext context)
        {
            return ImportProxy(context).GetImportJobs();
        }

        /// <summary>A proxy of the server signed in to, calling with the context's ticket.</summary>
        private static PackageService ImportProxy(SecurityContext context)
        {
            var service = new PackageService { SecurityHeaderValue = new Autodesk.Connectivity.WebServices.PackageSvc.SecurityHeader { Ticket = context.Ticket, UserId = context.UserID } };
            ServiceExtension.InitializeService(service, ConnectionManager.Instance.Connection.Server);
            return service;
        }
    }
}
