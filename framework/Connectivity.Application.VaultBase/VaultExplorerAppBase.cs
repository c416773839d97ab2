using System;
using System.Drawing;

using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Explorer.Framework;
using Connectivity.Proxies.Replication;
using Connectivity.Proxies.Utils;

namespace Connectivity.Application.VaultBase
{
    /// <summary>
    /// The vault explorer application: a shell that signs in to one vault, whose modules register
    /// their object types and commands with it and learn of its sign-in and sign-out.
    /// </summary>
    public class VaultExplorerAppBase : ApplicationClass
    {
        private readonly VaultManager m_vaultManager = new VaultManager();

        public VaultExplorerAppBase(string productName)
            : base(productName)
        {
            Instance = this;
        }

        public static VaultExplorerAppBase Instance { get; private set; }

        public VaultManager VaultManager
        {
            get { return m_vaultManager; }
        }

        private Wkgrp m_localWorkgroup;
        private VaultConnection m_localWorkgroupConnection;

        /// <summary>The replication workgroup of the server's site, read once per sign-in.</summary>
        public Wkgrp LocalWorkgroup
        {
            get
            {
                if (m_localWorkgroupConnection != m_vaultManager.Connection && m_vaultManager.Connection != null)
                {
                    m_localWorkgroup = ReplicationServiceMethods.GetLocalWorkgroup(m_vaultManager.Connection.SecurityContext);
                    m_localWorkgroupConnection = m_vaultManager.Connection;
                }
                return m_localWorkgroup;
            }
        }

        /// <summary>Raised when the application has signed in to a vault.</summary>
        public event EventHandler AppSignin;

        /// <summary>Signs in to the vault of a server with a user's name and password; the sign-in's error is thrown.</summary>
        public void SignIn(string server, string vault, string userName, string password)
        {
            var result = Autodesk.DataManagement.Client.Framework.Vault.Library.ConnectionManager.LogIn(server, vault, userName, password, AuthenticationFlags.Standard, null);
            if (!result.Success)
                throw result.Exception;
            ConnectionManager.Instance.Connection = result.Connection;
            m_vaultManager.Connection = new VaultConnection(result.Connection);
            if (AppSignin != null)
                AppSignin(this, EventArgs.Empty);
        }

        /// <summary>Signs out of the vault, if signed in.</summary>
        public void SignOut()
        {
            if (m_vaultManager.Connection == null)
                return;
            OnAppSignout(EventArgs.Empty);
            Autodesk.DataManagement.Client.Framework.Vault.Library.ConnectionManager.LogOut(ConnectionManager.Instance.Connection);
            ConnectionManager.Instance.Connection = null;
            m_vaultManager.Connection = null;
        }
    }

    /// <summary>The vault the application is signed in to.</summary>
    public class VaultManager
    {
        /// <summary>The connection; null while signed out.</summary>
        public VaultConnection Connection { get; internal set; }
    }

    /// <summary>A signed-in connection: the server, the vault and who is signed in.</summary>
    public class VaultConnection
    {
        internal VaultConnection(Connection connection)
        {
            Host = connection.Server;
            VaultName = connection.Vault;
            SecurityContext = new SecurityContext(connection.UserID, connection.Ticket);
        }

        public string Host { get; private set; }
        public string VaultName { get; private set; }
        public SecurityContext SecurityContext { get; private set; }
    }

    /// <summary>
    /// The vault client's images by id. The artwork is not part of this build: each id has a
    /// blank placeholder of its size.
    /// </summary>
    public static class VaultImages
    {
        public enum ImageIds16
        {
            Item,
            ItemMaster
        }

        public static ImageInfo GetImageInfo(ImageIds16 id)
        {
            return new ImageInfo("Vault16." + id, new Bitmap(16, 16));
        }
    }
}
