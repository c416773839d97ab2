using System.ComponentModel;

using Autodesk.Connectivity.Extensibility.Framework;
using Autodesk.Connectivity.WebServices;

namespace Autodesk.Connectivity.WebServicesTools
{
    /// <summary>
    /// Credentials that allow impersonating a specific user on connectivity
    /// </summary>
    public class ContainerCredentials : IWebServiceCredentials
    {
        private IWebServiceCredentials m_innerCredentials;

        /// <summary>
        /// Constructor for ContainerCredentials
        /// </summary>
        /// <param name="innerCredentials">Inner credentials for authentication to container server</param>
        /// <param name="userId">User ID for impersonation</param>
        /// <param name="ticket">Authentication ticket</param>
        public ContainerCredentials(IWebServiceCredentials innerCredentials, long userId, string ticket)
        {
            // Must not be null: server and vault names, the Supports flags, sign-in and sign-out
            // all read through it.
            m_innerCredentials = innerCredentials;
            // The header starts as the impersonated user from the arguments, not the identity of
            // the inner credentials, and stays so until SignIn replaces it.
            this.SecurityHeaderInfo = new SecurityHeaderInfo(userId, ticket);
        }

        /// <summary>
        /// Server name
        /// </summary>
        public string ServerName
        {
            get { return m_innerCredentials.ServerName; }
        }

        /// <summary>
        /// Vault name
        /// </summary>
        public string VaultName
        {
            get { return m_innerCredentials.VaultName; }
        }

        /// <summary>
        /// Requires sign in
        /// </summary>
        public bool RequiresSignIn
        {
            // Always false, whatever the inner credentials report, because the constructor already
            // supplies a usable header.
            get { return false; }
        }

        /// <summary>
        /// Requires sign out
        /// </summary>
        public bool RequiresSignOut
        {
            get { return false; }
        }

        /// <summary>
        /// Supports sign in
        /// </summary>
        public bool SupportsSignIn
        {
            get { return m_innerCredentials.SupportsSignIn; }
        }

        /// <summary>
        /// Supports sign out
        /// </summary>
        public bool SupportsSignOut
        {
            get { return m_innerCredentials.SupportsSignOut; }
        }

        /// <summary>
        /// Gets the security information that represents the client's credentials
        /// </summary>
        public SecurityHeaderInfo SecurityHeaderInfo { get; private set; }

        /// <summary>
        /// This method is actually part of the IWebServiceCredentials interface.  It signs in
        /// through the inner credentials and keeps the security header info they return.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public SecurityHeaderInfo SignIn(SecurityService secSvc, WinAuthService winAuthSvc)
        {
            // Overwrites the impersonation header from the constructor with whatever the inner
            // credentials return.
            this.SecurityHeaderInfo = m_innerCredentials.SignIn(secSvc, winAuthSvc);

            return this.SecurityHeaderInfo;
        }


        /// <summary>
        /// This method is actually part of the IWebServiceCredentials interface.  It signs out
        /// through the inner credentials.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SignOut(SecurityService secSvc, WinAuthService winAuthSvc)
        {
            // SecurityHeaderInfo is left unchanged here, so it still holds the last header after
            // signing out.
            m_innerCredentials.SignOut(secSvc, winAuthSvc);
        }
    }
}
