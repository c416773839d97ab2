using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

using Connectivity.Core.Objects;
using Connectivity.Server.Common.Common;

namespace Connectivity.Common
{
    /// <summary>
    /// Works as the file server's impersonation account (system.web/identity of its
    /// configuration) between Login and Logout; with no account configured it works as the
    /// current user.
    /// </summary>
    public class ImpersonateUser
    {
        private const int LOGON32_LOGON_INTERACTIVE = 2;
        private const int LOGON32_PROVIDER_DEFAULT = 0;

        private static readonly ImpersonateUser s_instance = new ImpersonateUser();

        private ImpersonatingUser m_account;
        private WindowsImpersonationContext m_context;

        public static ImpersonateUser Instance
        {
            get { return s_instance; }
        }

        /// <summary>Logs on as the configured account, if there is one.</summary>
        public void Login()
        {
            if (m_account == null)
                m_account = ConfigServiceUtil.GetImpersonatingUser(new ConfigReader(ConfigReader.ConfigSource.User));
            if (!string.IsNullOrEmpty(m_account.UserName))
                Login(m_account.UserName, m_account.Password);
        }

        /// <summary>Logs on as the account given ("domain\user" or "user") and works as it.</summary>
        public void Login(string userName, string password)
        {
            string domain = ".";
            int slash = userName.IndexOf('\\');
            if (slash >= 0)
            {
                domain = userName.Substring(0, slash);
                userName = userName.Substring(slash + 1);
            }

            IntPtr token;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                // Mono's tokens off Windows are user ids, and impersonating one sets the
                // effective user of the process.
                Logout();
                m_context = new WindowsIdentity(UnixLogon(userName, password)).Impersonate();
                return;
            }
            if (!LogonUser(userName, domain, password, LOGON32_LOGON_INTERACTIVE, LOGON32_PROVIDER_DEFAULT, out token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            try
            {
                Logout();
                m_context = new WindowsIdentity(token).Impersonate();
            }
            finally
            {
                CloseHandle(token);
            }
        }

        /// <summary>
        /// The user id of a local account whose password is the one given, checked against the
        /// system's shadow passwords (which only root can read).
        /// </summary>
        private static IntPtr UnixLogon(string userName, string password)
        {
            IntPtr account = getpwnam(userName);
            IntPtr shadow = getspnam(userName);
            if (account == IntPtr.Zero || shadow == IntPtr.Zero)
                throw new Win32Exception(1326, "The user name or password is incorrect.");
            string hash = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(shadow, IntPtr.Size));
            IntPtr check = crypt(password, hash);
            if (string.IsNullOrEmpty(hash) || check == IntPtr.Zero || Marshal.PtrToStringAnsi(check) != hash)
                throw new Win32Exception(1326, "The user name or password is incorrect.");
            // struct passwd: name, password, then the user id
            return (IntPtr)Marshal.ReadInt32(account, 2 * IntPtr.Size);
        }

        /// <summary>Works as the current user again.</summary>
        public void Logout()
        {
            if (m_context != null)
            {
                m_context.Undo();
                m_context = null;
            }
        }

        /// <summary>Reads the configured account again at the next Login.</summary>
        public void ResetUserInfo()
        {
            m_account = null;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LogonUser(string userName, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("libc")]
        private static extern IntPtr getpwnam(string name);

        [DllImport("libc")]
        private static extern IntPtr getspnam(string name);

        [DllImport("libcrypt.so.1")]
        private static extern IntPtr crypt(string key, string salt);
    }
}

namespace Connectivity.Common.Windows
{
    public static class Api
    {
        /// <summary>The target of a DOS device name such as "Z:", as QueryDosDevice gives it.</summary>
        public static int QueryDosDevice(string deviceName, out string targetPath)
        {
            // only Windows has DOS devices
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                targetPath = string.Empty;
                return 0;
            }
            var buffer = new char[65536];
            int count = QueryDosDeviceW(deviceName, buffer, buffer.Length);
            targetPath = new string(buffer, 0, Math.Max(0, count));
            return count;
        }

        [DllImport("kernel32.dll", EntryPoint = "QueryDosDeviceW", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int QueryDosDeviceW(string deviceName, [Out] char[] targetPath, int max);
    }
}

namespace Connectivity.Common.Vault
{
    public static class VaultCommon
    {
        /// <summary>Prepares the vault library for the application.</summary>
        public static void Initialize()
        {
            Autodesk.DataManagement.Client.Framework.Vault.Library.Initialize();
        }
    }
}

namespace Connectivity.Common.Vault
{
    public static class Utilities
    {
        /// <summary>Whether a vault server answers on this machine.</summary>
        public static bool IsAutodeskDataManagementServerInstalled
        {
            get
            {
                try
                {
                    Autodesk.Connectivity.WebServicesTools.WebServiceManager.GetServerIdentities("localhost");
                    return true;
                }
                catch (System.Exception)
                {
                    return false;
                }
            }
        }
    }
}
