using System.ComponentModel;
using Autodesk.Connectivity.WebServices;

namespace Autodesk.Connectivity.WebServicesTools
{
    /// <summary>
    /// Credentials of a session that was signed in elsewhere: the user id and ticket are used as
    /// they are, and the session is neither signed in again nor signed out by the manager.
    /// </summary>
    public class UserIdTicketCredentials : IWebServiceCredentials
    {
        public UserIdTicketCredentials(ServerIdentities serverIdentities, string vaultName, long userId, string ticket)
        {
            ServerName = serverIdentities.DataServer;
            VaultName = vaultName;
            SecurityHeaderInfo = new SecurityHeaderInfo(userId, ticket);
        }

        public string ServerName { get; private set; }

        public string VaultName { get; private set; }

        public bool RequiresSignIn => false;

        public bool RequiresSignOut => false;

        public bool SupportsSignIn => false;

        public bool SupportsSignOut => false;

        public SecurityHeaderInfo SecurityHeaderInfo { get; private set; }

        /// <summary>
        /// Not called by the WebServiceManager, as RequiresSignIn is false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public SecurityHeaderInfo SignIn(SecurityService secSvc, WinAuthService winAuthSvc)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Not called by the WebServiceManager, as RequiresSignOut is false.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SignOut(SecurityService secSvc, WinAuthService winAuthSvc)
        {
            throw new System.NotSupportedException();
        }
    }
}
