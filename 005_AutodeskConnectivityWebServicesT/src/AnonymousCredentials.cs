/*
 * Supplies credentials for a server that is used without signing in. It names the server, reports
 * sign-in and sign-out as neither required nor supported, and offers a header built once with
 * SecurityHeaderInfo's parameterless constructor. Because RequiresSignIn is false,
 * WebServiceManager copies this header into its security and Windows-auth proxies instead of
 * calling SignIn. Its sign-out path skips these credentials because RequiresSignOut is false, and
 * its re-sign-in hook skips them because SupportsSignIn is false.
 */
using Autodesk.Connectivity.WebServices;
using SecuritySvc = Autodesk.Connectivity.WebServices.SecuritySvc;

using Autodesk.Connectivity.Extensibility.Framework;

namespace Autodesk.Connectivity.WebServicesTools
{
    /// <summary>
    /// Anonymous credentials for use with WebServiceManager/
    /// Applications configured to allow anonymous sign-in.
    /// </summary>
    public class AnonymousCredentials : IWebServiceCredentials
    {
        public AnonymousCredentials( string serverName ) 
        {
            ServerName = serverName;

            SecurityHeaderInfo = new SecurityHeaderInfo();
        }

        /// <summary>
        /// Uses the data server from the identities, such as those returned by
        /// WebServiceManager.GetServerIdentities, as the server name; a null serverIdentities
        /// throws NullReferenceException before the other constructor runs.
        /// </summary>
        public AnonymousCredentials(ServerIdentities serverIdentities)
            : this(serverIdentities.DataServer)
        {
        }

        public string ServerName { get; private set; }

        public string VaultName
        {
            get
            {
                return string.Empty;
            }
        }

        public bool RequiresSignIn
        {
            get
            {
                return false;
            }
        }

        public bool RequiresSignOut
        {
            get
            {
                return false;
            }
        }

        public bool SupportsSignIn
        {
            get
            {
                return false;
            }
        }

        public bool SupportsSignOut
        {
            get
            {
                return false;
            }
        }

        public SecurityHeaderInfo SecurityHeaderInfo { get; private set; }
       
        /// <summary>
        /// This method is not called by the WebServieManager
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public SecurityHeaderInfo SignIn( SecurityService secSvc, WinAuthService winAuthSvc )
        {
            // Throws on every call; the manager reaches SignIn only through RequiresSignIn or
            // SupportsSignIn, and both are false here.
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// This method is not called by the WebServieManager
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SignOut( SecurityService secSvc, WinAuthService winAuthSvc )
        {
            throw new System.NotSupportedException();
        }
    }
}
