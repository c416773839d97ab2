using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

namespace Autodesk.DataManagement.Client.Framework.Vault
{
    using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

    /// <summary>An error the vault server returned, by its error number.</summary>
    public class VaultServiceErrorException : Exception
    {
        private VaultServiceErrorException(int errorCode)
            : base("The vault server returned error " + errorCode + ".")
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }

        /// <summary>The exception for an error number of the older web services.</summary>
        public static VaultServiceErrorException CreateLegacyCustomVaultServiceErrorException(int errorCode)
        {
            return new VaultServiceErrorException(errorCode);
        }
    }

    /// <summary>The vault library's services for the running application.</summary>
    public static class Library
    {
        private static readonly ConnectionManagerService s_connectionManager = new ConnectionManagerService();

        public static ConnectionManagerService ConnectionManager
        {
            get { return s_connectionManager; }
        }

        /// <summary>Whether Initialize has run; the library's calls need it.</summary>
        public static bool IsInitialized { get; private set; }

        public static void Initialize()
        {
            IsInitialized = true;
        }
    }

    /// <summary>Makes and ends the application's connections to vaults.</summary>
    public class ConnectionManagerService
    {
        /// <summary>The editions of the vault server the application accepts.</summary>
        public VaultProductRequirements ProductRequirements { get; private set; }

        public void SetProductRequirements(VaultProductRequirements requirements)
        {
            ProductRequirements = requirements;
        }

        /// <summary>
        /// Signs in to a vault of a server, with the user's Windows account when the flags say
        /// ExternalUser, and with the user name and password otherwise.
        /// </summary>
        public Results.LogInResult LogIn(string server, string vault, string userName, string password, AuthenticationFlags flags, object progress)
        {
            try
            {
                ServerIdentities identities = WebServiceManager.GetServerIdentities(server);
                bool readOnly = (flags & AuthenticationFlags.ReadOnly) != 0;
                IWebServiceCredentials credentials = (flags & AuthenticationFlags.ExternalUser) != 0
                    ? (IWebServiceCredentials)new WinAuthCredentials(identities.DataServer, vault, readOnly)
                    : new UserPasswordCredentials(identities.DataServer, vault, userName, password, readOnly);
                var manager = new WebServiceManager(credentials);
                var connection = new Connection(manager, vault, credentials.SecurityHeaderInfo.UserId, server, flags);
                lock (m_connections)
                    m_connections.Add(connection);
                return new Results.LogInResult(connection, null);
            }
            catch (Exception ex)
            {
                return new Results.LogInResult(null, ex);
            }
        }

        /// <summary>
        /// The connections signed in here, kept until they log out: their managers sign their
        /// sessions out when they are collected.
        /// </summary>
        private readonly List<Connection> m_connections = new List<Connection>();

        /// <summary>
        /// Signs the session of the connection out: through the connection signed in here with its
        /// ticket, or else through the server's security service.
        /// </summary>
        public void LogOut(Connection connection)
        {
            if (connection == null)
                return;
            Connection signedIn;
            lock (m_connections)
            {
                signedIn = m_connections.FirstOrDefault(c => c == connection || c.Ticket == connection.Ticket);
                m_connections.Remove(signedIn);
            }
            if (signedIn != null)
                signedIn.WebServiceManager.Dispose();
            else
                connection.WebServiceManager.SecurityService.SignOut();
        }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Results
{
    public class LogInResult
    {
        internal LogInResult(Connection connection, Exception exception)
        {
            Connection = connection;
            Exception = exception;
        }

        public bool Success
        {
            get { return Connection != null; }
        }

        public Connection Connection { get; private set; }

        /// <summary>Why the sign-in failed; null when it succeeded.</summary>
        public Exception Exception { get; private set; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections
{
    [Flags]
    public enum AuthenticationFlags
    {
        Standard = 1,
        Vault = 2,
        ReadOnly = 4,
        ExternalUser = 8
    }

    /// <summary>An application's signed-in connection to a vault: its services and who it is.</summary>
    public class Connection
    {
        /// <summary>Downloads and uploads move file contents in parts of this size.</summary>
        private const long PartSize = 10L * 1024 * 1024;

        public Connection(WebServiceManager webServiceManager, string vault, long userId, string server, AuthenticationFlags authenticationFlags)
        {
            WebServiceManager = webServiceManager;
            Vault = vault;
            UserID = userId;
            Server = server;
            AuthenticationFlags = authenticationFlags;
        }

        public WebServiceManager WebServiceManager { get; private set; }
        public string Vault { get; private set; }
        public long UserID { get; private set; }
        public string Server { get; private set; }
        public AuthenticationFlags AuthenticationFlags { get; private set; }

        public bool IsReadOnly
        {
            get { return (AuthenticationFlags & AuthenticationFlags.ReadOnly) != 0; }
        }

        public long PartSizeInBytes
        {
            get { return PartSize; }
        }

        /// <summary>The ticket of the connection's session.</summary>
        public string Ticket
        {
            get { return WebServiceManager.SecurityService.SecurityHeader.Ticket; }
        }
    }

    /// <summary>An edition of the vault server and whether an application needs it.</summary>
    public class VaultProduct
    {
        public enum Requirements
        {
            NotRequired,
            Required
        }

        public Requirements Requirement { get; set; }
    }

    /// <summary>Which editions of the vault server an application needs.</summary>
    public class VaultProductRequirements
    {
        public VaultProductRequirements()
        {
            Collaboration = new VaultProduct();
            Professional = new VaultProduct();
            Vault = new VaultProduct();
            Workgroup = new VaultProduct();
        }

        public VaultProduct Collaboration { get; private set; }
        public VaultProduct Professional { get; private set; }
        public VaultProduct Vault { get; private set; }
        public VaultProduct Workgroup { get; private set; }
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Forms.Settings
{
    /// <summary>Shows its own dialog for a server error, such as a password change for a password policy error.</summary>
    public interface ICustomUIExceptionProvider
    {
        void HandleException(Exception exception, ref DialogResult result);
    }

    public static class CustomUIExceptionRegistration
    {
        /// <summary>The provider for the error; this build registers none, so there is none.</summary>
        public static ICustomUIExceptionProvider GetProvider(VaultServiceErrorException exception)
        {
            return null;
        }
    }

    public static class DarkSkyUtils
    {
        /// <summary>Whether the application runs in the hosted mode, which has no external account sign-in; this installation is not hosted.</summary>
        public static bool IsDarkSkyEnabled()
        {
            return false;
        }
    }
}
