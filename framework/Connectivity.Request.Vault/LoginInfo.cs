using System;
using System.Security.Principal;

namespace Connectivity.Request.Vault.Currency
{
    [Flags]
    public enum AuthType
    {
        Standard = 1,
        Windows = 2,
        AutodeskId = 4
    }

    /// <summary>How the user signed in to the server.</summary>
    public class LoginInfo
    {
        /// <summary>A Windows sign-in of the current Windows user.</summary>
        public LoginInfo(bool autoLogin)
            : this(WindowsIdentity.GetCurrent().Name, string.Empty, autoLogin, AuthType.Windows)
        {
        }

        public LoginInfo(string user, string password, bool autoLogin, AuthType authType)
        {
            User = user;
            Password = password;
            AutoLogin = autoLogin;
            AuthType = authType;
        }

        public string User { get; private set; }
        public string Password { get; private set; }

        /// <summary>Whether the application signs in with this login by itself next time.</summary>
        public bool AutoLogin { get; private set; }
        public AuthType AuthType { get; private set; }
    }
}
