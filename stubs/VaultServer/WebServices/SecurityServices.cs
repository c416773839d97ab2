// Stand-in for the vault server: its sign-in services.
using System;
using System.Linq;

using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    public class SecurityService : WebServiceBase<SecuritySvc.SecurityHeader>
    {
        public SecurityService() : base("SecurityService.asmx") { }

        public void SignIn(string userName, string userPassword, string knowledgeVault)
        {
            Invoke("SignIn", new object[] { userName, userPassword, knowledgeVault }, () =>
            {
                SetHeader(SignInWithPassword(userName, userPassword, knowledgeVault, false));
                return new object[] { null };
            });
        }

        public void SignIn2(string userName, string userPassword)
        {
            Invoke("SignIn2", new object[] { userName, userPassword }, () =>
            {
                SetHeader(SignInWithPassword(userName, userPassword, null, false));
                return new object[] { null };
            });
        }

        public void SignInReadOnly(string userName, string userPassword, string knowledgeVault)
        {
            Invoke("SignInReadOnly", new object[] { userName, userPassword, knowledgeVault }, () =>
            {
                SetHeader(SignInWithPassword(userName, userPassword, knowledgeVault, true));
                return new object[] { null };
            });
        }

        public void SignOut()
        {
            Invoke("SignOut", new object[0], () => Call((data, session) =>
            {
                data.Sessions.Remove(session);
                return new object[] { null };
            }));
        }

        /// <summary>The session of the header's ticket, as the server knows it.</summary>
        public Session Session
        {
            get { return (Session)Invoke("get_Session", new object[0], () => Call((data, session) => new object[] { SessionOf(data, session) }))[0]; }
        }

        internal static Session SessionOf(VaultData data, SessionRecord session)
        {
            UserRecord user = data.User(session.UserId);
            return new Session { Authorization = session.Ticket, User = new User { Id = user.Id, Name = user.Name } };
        }

        /// <summary>
        /// Gives a user a new password, given the old one; the user need not be signed in, as a
        /// password that the password policy refuses cannot sign in.
        /// </summary>
        public void ChangePassword(string userName, string oldPassword, string newPassword)
        {
            Invoke("ChangePassword", new object[] { userName, oldPassword, newPassword }, () => VaultStore.Run(true, data =>
            {
                UserRecord user = CheckCredentials(data, userName, oldPassword);
                if ((newPassword ?? string.Empty).Length < data.MinimumPasswordLength)
                    throw ServerFault.Create(ServerFault.PasswordNotCompliant, "The password must be at least " + data.MinimumPasswordLength + " characters long.");
                user.SetPassword(newPassword ?? string.Empty);
                return new object[] { null };
            }));
        }

        private static SessionRecord SignInWithPassword(string userName, string password, string vaultName, bool readOnly)
        {
            return VaultStore.Run(true, data =>
            {
                UserRecord user = CheckCredentials(data, userName, password);
                if ((password ?? string.Empty).Length < data.MinimumPasswordLength)
                    throw ServerFault.Create(ServerFault.PasswordNotCompliant, "The password does not comply with the password policy of the server.");
                return VaultStore.OpenSession(data, user, vaultName, readOnly);
            });
        }

        private static UserRecord CheckCredentials(VaultData data, string userName, string password)
        {
            UserRecord user = data.Users.FirstOrDefault(u => string.Equals(u.Name, userName, StringComparison.OrdinalIgnoreCase));
            if (user == null || !user.IsActive || !user.CheckPassword(password))
                throw ServerFault.Create(ServerFault.IncorrectCredentials, "The user name or password is incorrect.");
            return user;
        }
    }

    /// <summary>
    /// Signs in the operating-system user of this process, mapped to the vault user of that name.
    /// </summary>
    public class WinAuthService : WebServiceBase<WinAuthSvc.SecurityHeader>
    {
        public WinAuthService() : base("WinAuth/WinAuthService.asmx") { }

        public void SignIn(string knowledgeVault)
        {
            Invoke("SignIn", new object[] { knowledgeVault }, () =>
            {
                SetHeader(SignInWindowsUser(knowledgeVault, false));
                return new object[] { null };
            });
        }

        public void SignInReadOnly(string knowledgeVault)
        {
            Invoke("SignInReadOnly", new object[] { knowledgeVault }, () =>
            {
                SetHeader(SignInWindowsUser(knowledgeVault, true));
                return new object[] { null };
            });
        }

        public void SignIn2()
        {
            Invoke("SignIn2", new object[0], () =>
            {
                SetHeader(SignInWindowsUser(null, false));
                return new object[] { null };
            });
        }

        private SessionRecord SignInWindowsUser(string vaultName, bool readOnly)
        {
            // Without the default credentials the request carries no Windows identity.
            string osUser = UseDefaultCredentials ? Environment.UserName : null;
            return VaultStore.Run(true, data =>
            {
                // This stub matches only the bare user name of this process, with no domain,
                // against the vault user names; the real service uses the Windows identity that
                // authenticated the request.
                UserRecord user = data.Users.FirstOrDefault(u => string.Equals(u.Name, osUser, StringComparison.OrdinalIgnoreCase));
                if (user == null || !user.IsActive)
                    throw ServerFault.Create(ServerFault.IncorrectCredentials, "The Windows user '" + osUser + "' is not a user of this server.");
                return VaultStore.OpenSession(data, user, vaultName, readOnly);
            });
        }
    }

    public class AuthService : WebServiceBase<AuthSvc.SecurityHeader>
    {
        public AuthService() : base("AuthService.svc") { }

        /// <summary>The session of the header's ticket, as the server knows it.</summary>
        public Session Session
        {
            get { return (Session)Invoke("get_Session", new object[0], () => Call((data, session) => new object[] { SecurityService.SessionOf(data, session) }))[0]; }
        }
    }

    /// <summary>Answers without a session: what the server is.</summary>
    public class InformationService : WebServiceBase<InformationSvc.SecurityHeader>
    {
        /// <summary>This server's version, which clients check for compatibility.</summary>
        public const string ServerVersion = "27.0";

        public InformationService() : base("InformationService.asmx") { }

        /// <summary>The server's version.</summary>
        public string Discover()
        {
            return (string)Invoke("Discover", new object[0], () => new object[] { ServerVersion })[0];
        }

        /// <summary>The products this server runs: the base vault server and the professional one, with items.</summary>
        public string[] GetSupportedProducts()
        {
            return (string[])Invoke("GetSupportedProducts", new object[0], () => new object[] { new[] { "Vault", "VaultProfessional" } })[0];
        }

        public ServerIdentities GetServerIdentities()
        {
            return (ServerIdentities)Invoke("GetServerIdentities", new object[0], () =>
            {
                // This stub gives the host of this proxy's URL as both identities; a real server
                // reports its own data and file servers, which can differ.
                string host = new Uri(Url).Authority;
                return new object[] { new ServerIdentities { DataServer = host, FileServer = host } };
            })[0];
        }
    }
}
