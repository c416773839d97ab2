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
        /// <summary>The server's error for a password that its password policy refuses.</summary>
        private const int PasswordNotCompliant = 327;

        /// <summary>The provider for the error: a password change for a password the policy refuses, else none.</summary>
        public static ICustomUIExceptionProvider GetProvider(VaultServiceErrorException exception)
        {
            return exception.ErrorCode == PasswordNotCompliant ? new ChangePasswordProvider() : null;
        }

        /// <summary>Offers the user, named in the exception's Data with the server, to change the password.</summary>
        private class ChangePasswordProvider : ICustomUIExceptionProvider
        {
            public void HandleException(Exception exception, ref DialogResult result)
            {
                using (var dialog = new ChangePasswordDialog((string)exception.Data["ServerName"], (string)exception.Data["UserName"]))
                    result = dialog.ShowDialog();
            }
        }
    }

    /// <summary>Changes a user's password on the server, given the old one.</summary>
    public class ChangePasswordDialog : Form
    {
        private readonly string m_server;
        private readonly string m_userName;
        private readonly TextBox m_oldPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox m_newPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly TextBox m_confirmPassword = new TextBox { UseSystemPasswordChar = true };
        private readonly Label m_message = new Label { AutoSize = false, ForeColor = System.Drawing.Color.DarkRed };

        public ChangePasswordDialog(string server, string userName)
        {
            m_server = server;
            m_userName = userName;
            Text = "Change Password";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = ShowInTaskbar = false;
            ClientSize = new System.Drawing.Size(400, 230);

            var layout = new TableLayoutPanel { Dock = DockStyle.Top, Height = 170, ColumnCount = 2, Padding = new Padding(10) };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            var intro = new Label { Text = "The password of " + userName + " does not comply with the password policy of the server. Choose a new one.", AutoSize = false, Dock = DockStyle.Fill, Height = 40 };
            layout.Controls.Add(intro, 0, 0);
            layout.SetColumnSpan(intro, 2);
            AddRow(layout, "Old password:", m_oldPassword, 1);
            AddRow(layout, "New password:", m_newPassword, 2);
            AddRow(layout, "Confirm password:", m_confirmPassword, 3);
            m_message.Dock = DockStyle.Fill;
            layout.Controls.Add(m_message, 0, 4);
            layout.SetColumnSpan(m_message, 2);

            var ok = new Button { Text = "OK", Location = new System.Drawing.Point(140, 190) };
            var cancel = new Button { Text = "Cancel", Location = new System.Drawing.Point(225, 190), DialogResult = DialogResult.Cancel };
            var help = new Button { Text = "Help", Location = new System.Drawing.Point(310, 190) };
            ok.Click += (sender, e) => ChangePassword();
            help.Click += (sender, e) => ShowHelp();
            HelpRequested += (sender, e) =>
            {
                ShowHelp();
                e.Handled = true;
            };
            Controls.AddRange(new Control[] { layout, ok, cancel, help });
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static void AddRow(TableLayoutPanel layout, string label, TextBox box, int row)
        {
            layout.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, row);
            box.Dock = DockStyle.Fill;
            layout.Controls.Add(box, 1, row);
        }

        /// <summary>The help of the application, through its custom help provider.</summary>
        private void ShowHelp()
        {
            var provider = Framework.Forms.Library.ApplicationConfiguration.CustomHelpProvider;
            if (provider != null && provider.CanShowHelp(Framework.Forms.Library.HelpIds.ChangeVaultPasswordDialog, this))
                provider.ShowHelp(Framework.Forms.Library.HelpIds.ChangeVaultPasswordDialog, this);
        }

        private void ChangePassword()
        {
            if (m_newPassword.Text != m_confirmPassword.Text)
            {
                m_message.Text = "The new passwords differ.";
                return;
            }
            try
            {
                var service = new Autodesk.Connectivity.WebServices.SecurityService();
                var address = new UriBuilder(service.Url);
                string[] hostAndPort = (m_server ?? string.Empty).Split(':');
                address.Host = hostAndPort[0];
                if (hostAndPort.Length > 1)
                    address.Port = int.Parse(hostAndPort[1]);
                service.Url = address.Uri.ToString();
                service.ChangePassword(m_userName, m_oldPassword.Text, m_newPassword.Text);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                m_message.Text = ex.Message;
            }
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
