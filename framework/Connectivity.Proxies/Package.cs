using Autodesk.Connectivity.WebServices;
using Connectivity.Application.VaultBase;
using Connectivity.Proxies.Utils;

namespace Connectivity.Proxies.Package
{
    /// <summary>The package service's calls, for the session of the security context (the application's connection).</summary>
    public static partial class PackageServiceMethods
    {
        private static PackageService Service(SecurityContext context)
        {
            return ConnectionManager.Instance.Connection.WebServiceManager.PackageService;
        }

        /// <summary>The ERP link's queues; null while none is set.</summary>
        public static MSMQSettings GetMSMQConfiguration(SecurityContext context)
        {
            return Service(context).GetMSMQConfiguration();
        }

        public static void SetMSMQConfiguration(SecurityContext context, MSMQSettings settings)
        {
            Service(context).SetMSMQConfiguration(settings);
        }

        /// <summary>Whether the server reaches the link's queues.</summary>
        public static bool TestMSMQConfiguration(SecurityContext context, MSMQSettings settings)
        {
            return Service(context).TestMSMQConfiguration(settings);
        }
    }
}
