using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;

namespace Connectivity.Proxies.Utils
{
    /// <summary>What the proxies of the client services share; the connection carries the server and ticket.</summary>
    public class CommonProxyInfo
    {
        private static readonly CommonProxyInfo s_instance = new CommonProxyInfo();

        public static CommonProxyInfo Instance
        {
            get { return s_instance; }
        }

        /// <summary>The user and session of the vault signed in to; null while signed out.</summary>
        public SecurityContext SecurityContext
        {
            get
            {
                var connection = Connectivity.Application.VaultBase.ConnectionManager.Instance.Connection;
                return connection == null ? null : new SecurityContext(connection.UserID, connection.Ticket);
            }
        }
    }

    /// <summary>Who a proxy's calls are made for: the user and the session's ticket.</summary>
    public class SecurityContext
    {
        public SecurityContext(long userId, string ticket)
        {
            UserID = userId;
            Ticket = ticket;
        }

        public long UserID { get; private set; }
        public string Ticket { get; private set; }
    }

    public static class SecurityUtilities
    {
        /// <summary>The web method's address moved to the server given (scheme, host and port).</summary>
        public static string AdjustWebMethodUrlHostName(string url, string server)
        {
            return WebServiceManager.AdjustWebMethodUrlHostName(url, server);
        }
    }

    public static class ServiceExtension
    {
        /// <summary>Points a web-service proxy at the server given.</summary>
        public static void InitializeService(object proxy, string server)
        {
            var service = (IWebService)proxy;
            service.Url = SecurityUtilities.AdjustWebMethodUrlHostName(service.Url, server);
        }
    }
}
