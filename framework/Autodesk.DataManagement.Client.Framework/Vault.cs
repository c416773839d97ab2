using System;
using System.Windows.Forms;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

namespace Autodesk.DataManagement.Client.Framework.Vault
{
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
    }
}

namespace Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections
{
    /// <summary>An application's connection to a vault.</summary>
    public class Connection
    {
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
