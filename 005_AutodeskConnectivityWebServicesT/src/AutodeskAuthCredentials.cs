using System.ComponentModel;
using Autodesk.Connectivity.WebServices;

namespace Autodesk.Connectivity.WebServicesTools
{
    /// <summary>
    /// Credentials of an account signed in through the external account sign-in
    /// (AutodeskAccount.Login).
    /// </summary>
    public class AutodeskAuthCredentials : IWebServiceCredentials
    {
        private readonly IAutodeskAccount m_account;

        public AutodeskAuthCredentials(ServerIdentities serverIdentities, string vaultName, IAutodeskAccount account, LicensingAgent licensingAgent)
        {
            ServerName = serverIdentities.DataServer;
            VaultName = vaultName;
            m_account = account;
            LicensingAgent = licensingAgent;
        }

        public string ServerName { get; private set; }

        public string VaultName { get; private set; }

        public LicensingAgent LicensingAgent { get; private set; }

        public bool RequiresSignIn => true;

        public bool RequiresSignOut => true;

        public bool SupportsSignIn => true;

        public bool SupportsSignOut => true;

        public SecurityHeaderInfo SecurityHeaderInfo { get; private set; }

        /// <summary>
        /// The vault server accepts an external account only through the external account
        /// service, which this installation does not have.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public SecurityHeaderInfo SignIn(SecurityService secSvc, WinAuthService winAuthSvc)
        {
            throw new System.NotSupportedException("The external account sign-in of " + m_account.AccountEmail + " is not available.");
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SignOut(SecurityService secSvc, WinAuthService winAuthSvc)
        {
            secSvc.SignOut();
        }
    }
}
