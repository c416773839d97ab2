using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Services.Protocols;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.DataManagement.Client.Framework.Vault;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.DataManagement.Client.Framework.Vault.Results;

namespace Connectivity.WebClient.Framework
{
    /// <summary>
    /// Who the browser is signed in as: the last logon (cookie PSLogInfo: server, vault, user,
    /// Windows authentication), and the session of the vault connection (an encrypted cookie that
    /// carries the connection's server, vault, user id, ticket and flags).
    /// </summary>
    public class PSSecurityContext
    {
        private const string LogInfoCookie = "PSLogInfo";
        private const string DefaultCookieName = "SecurityContext";

        private readonly string m_cookieName = DefaultCookieName;
        private Connection m_connection;

        public PSSecurityContext()
        {
        }

        public PSSecurityContext(Connection connection, string cookieName)
        {
            m_connection = connection;
            m_cookieName = cookieName;
        }

        public string Server { get; private set; }
        public string Vault { get; private set; }
        public string UserName { get; private set; }
        public bool WinAuth { get; private set; }

        private static HttpContext Context
        {
            get { return HttpContext.Current; }
        }

        /// <summary>Reads the last logon from its cookie.</summary>
        public void LoadLogonInfo()
        {
            HttpCookie cookie = Context.Request.Cookies[LogInfoCookie];
            if (cookie == null)
                return;
            Server = cookie.Values["server"];
            Vault = cookie.Values["vault"];
            UserName = cookie.Values["user"];
            bool winAuth;
            WinAuth = bool.TryParse(cookie.Values["winauth"], out winAuth) && winAuth;
        }

        /// <summary>Keeps the logon in a cookie, so the next logon page offers it.</summary>
        public void SaveLogonInfo(string user, string vault, string server, bool winAuth)
        {
            UserName = user;
            Vault = vault;
            Server = server;
            WinAuth = winAuth;
            var cookie = new HttpCookie(LogInfoCookie) { Expires = DateTime.Now.AddYears(1), HttpOnly = true };
            cookie.Values["server"] = server;
            cookie.Values["vault"] = vault;
            cookie.Values["user"] = user;
            cookie.Values["winauth"] = winAuth.ToString();
            Context.Response.Cookies.Set(cookie);
        }

        /// <summary>Keeps the connection's session in its encrypted cookie.</summary>
        public void SaveSecurityContext()
        {
            if (m_connection == null)
                return;
            string data = string.Join("\\n", m_connection.Server, m_connection.Vault, m_connection.UserID.ToString(),
                m_connection.Ticket, ((int)m_connection.AuthenticationFlags).ToString());
            var ticket = new FormsAuthenticationTicket(1, m_cookieName, DateTime.Now, DateTime.Now.AddDays(1), false, data);
            Context.Response.Cookies.Set(new HttpCookie(m_cookieName, FormsAuthentication.Encrypt(ticket)) { HttpOnly = true });
        }

        /// <summary>The connection of the request's session cookie, or null.</summary>
        public Connection LoadVdfConnection()
        {
            return (Connection)LoadVdfConnection(Context.Request.Cookies[m_cookieName]);
        }

        /// <summary>
        /// The connection a session cookie carries, or null when there is no cookie or the server
        /// no longer knows the session.
        /// </summary>
        public object LoadVdfConnection(HttpCookie cookie)
        {
            if (cookie == null || string.IsNullOrEmpty(cookie.Value))
                return null;
            FormsAuthenticationTicket ticket;
            try
            {
                ticket = FormsAuthentication.Decrypt(cookie.Value);
            }
            catch (Exception)
            {
                return null;
            }
            string[] parts = ticket == null ? new string[0] : ticket.UserData.Split(new[] { "\\n" }, StringSplitOptions.None);
            long userId;
            int flags;
            if (parts.Length != 5 || !long.TryParse(parts[2], out userId) || !int.TryParse(parts[4], out flags))
                return null;

            try
            {
                ServerIdentities identities = WebServiceManager.GetServerIdentities(parts[0]);
                var manager = new WebServiceManager(new UserIdTicketCredentials(identities, parts[1], userId, parts[3]));
                // the server tells whether the session is still alive
                var session = manager.SecurityService.Session;
                m_connection = new Connection(manager, parts[1], userId, parts[0], (AuthenticationFlags)flags);
                return m_connection;
            }
            catch (SoapException)
            {
                return null;
            }
            catch (System.Net.WebException)
            {
                return null;
            }
        }

        /// <summary>Signs in to the vault; the connection is kept for SaveSecurityContext.</summary>
        public Connection SignIn(string user, string password, string vault, string server, bool readOnly)
        {
            AuthenticationFlags flags = AuthenticationFlags.Standard | AuthenticationFlags.Vault;
            if (readOnly)
                flags |= AuthenticationFlags.ReadOnly;
            LogInResult result = Library.ConnectionManager.LogIn(server, vault, user, password, flags, null);
            if (!result.Success)
                throw result.Exception;
            m_connection = result.Connection;
            return m_connection;
        }

        /// <summary>Ends the session of the request's cookie on the server and forgets the cookie.</summary>
        public void SignOut()
        {
            Connection connection = m_connection ?? LoadVdfConnection();
            Context.Response.Cookies.Set(new HttpCookie(m_cookieName, string.Empty) { Expires = DateTime.Now.AddDays(-1) });
            m_connection = null;
            if (connection != null)
                Library.ConnectionManager.LogOut(connection);
        }

        /// <summary>Whether the server's services answer, and are of a version this client knows.</summary>
        public bool DiscoverProxies(string server)
        {
            try
            {
                WebServiceManager.GetServerIdentities(server);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>What the connection's user may do on its server.</summary>
    public class SecurityGateway
    {
        /// <summary>The permission of administrators.</summary>
        private const long AdministrationPermission = 46;

        /// <summary>The permission to read items.</summary>
        private const long ItemReadPermission = 81;

        private readonly Connection m_connection;

        public SecurityGateway(Connection connection)
        {
            m_connection = connection;
        }

        public bool UserHasAdministratorRole()
        {
            return HasPermission(AdministrationPermission);
        }

        public bool UserHasItemPermission()
        {
            return HasPermission(ItemReadPermission);
        }

        /// <summary>Whether the server is the professional edition, which has items.</summary>
        public bool IsVaultProServer()
        {
            return m_connection.WebServiceManager.InformationService.GetSupportedProducts().Contains("VaultProfessional");
        }

        private bool HasPermission(long permission)
        {
            return m_connection.WebServiceManager.AdminService.GetPermissionsByUserId(m_connection.UserID).Any(p => p.Id == permission);
        }
    }
}
