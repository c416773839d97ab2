/*
 * Signs in with the current Windows account through the Windows-auth proxy, either to a named
 * vault, optionally read-only, or, with no vault name, to the server itself. It keeps the user id
 * and ticket the proxy holds afterwards. Because all four Requires and Supports flags are true,
 * WebServiceManager calls SignIn at start-up and again on re-sign-in, and calls SignOut when
 * disposed or finalized.
 */
using Autodesk.Connectivity.WebServices;
using SecuritySvc = Autodesk.Connectivity.WebServices.SecuritySvc;
using WinAuthSvc = Autodesk.Connectivity.WebServices.WinAuthSvc;

using Autodesk.Connectivity.Extensibility.Framework;

namespace Autodesk.Connectivity.WebServicesTools
{
    /// <summary>
    /// Windows Authentication credentials for use with WebServiceManager/
    /// Applications configured to require Windows Authentication.
    /// </summary>
    public class WinAuthCredentials : IWebServiceCredentials
    {
        /// <summary>
        /// readOnly selects SignInReadOnly when a vault name is given; with no vault name, a true
        /// readOnly makes SignIn throw.
        /// </summary>
        public WinAuthCredentials(string serverName, string vaultName, bool readOnly)
        {
            ServerName = serverName;
            VaultName = vaultName;
            ReadOnly = readOnly;
        }

        /// <summary>
        /// Signs in to the data server of the identities given; a null readOnly means false.
        /// </summary>
        public WinAuthCredentials(ServerIdentities serverIdentities, string vaultName, bool? readOnly, LicensingAgent licensingAgent)
            : this(serverIdentities.DataServer, vaultName, readOnly ?? false)
        {
            LicensingAgent = licensingAgent;
        }

        public LicensingAgent LicensingAgent { get; private set; }

        public WinAuthCredentials(string serverName, string vaultName)
            : this(serverName, vaultName, false)
        {
        }

        public string ServerName { get; private set; }
        public string VaultName { get; private set; }

        public bool ReadOnly { get; private set; }
        
        public bool RequiresSignIn
        {
            get
            {
                return true;
            }
        }

        public bool RequiresSignOut
        {
            get
            {
                return true;
            }
        }

        public bool SupportsSignIn
        {
            get
            {
                return true;
            }
        }

        public bool SupportsSignOut
        {
            get
            {
                return true;
            }
        }

        #region IWebServiceCredentials Members
        public SecurityHeaderInfo SecurityHeaderInfo { get; private set; }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public SecurityHeaderInfo SignIn(SecurityService secSvc, WinAuthService winAuthSvc)
        {
            // A null or empty vault name takes the vault-less path; for example, VaultName "Main"
            // with ReadOnly true calls SignInReadOnly("Main").
            if (this.VaultName != null && this.VaultName != string.Empty)
            {
                // We are using a vault but we may be logged out, so login and return
                if (this.ReadOnly)
                    winAuthSvc.SignInReadOnly(this.VaultName);
                else
                    winAuthSvc.SignIn(this.VaultName);
            }
            else
            {
                // No vault provided so we must be signing-in to the Windows Authentication Service for the server
                if (this.ReadOnly)
                    throw new ExtensionException(ErrorCodes.E_INVALID_ARG, "ReadOnly not supported for vault-less sign-in");

                winAuthSvc.SignIn2();
            }

            // Takes the header the Windows-auth proxy holds after the call, so SecurityHeaderInfo
            // stays null until the first successful SignIn.
            this.SecurityHeaderInfo = new SecurityHeaderInfo(winAuthSvc.SecurityHeaderValue.UserId, winAuthSvc.SecurityHeaderValue.Ticket);

            return this.SecurityHeaderInfo;
        }

        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public void SignOut(SecurityService secSvc, WinAuthService winAuthSvc)
        {
            // Signs out through the security proxy, not the Windows-auth one; the manager swallows
            // any exception from here and clears every proxy's header afterwards.
            secSvc.SignOut();
        }
        #endregion
    }
}
