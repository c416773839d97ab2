/*
 * Keeps one process-wide WebServiceManager that the three sign-in methods create from Windows,
 * user-name/password or Autodesk ID credentials, each storing its new manager in the same field.
 * IsSignedIn only reports whether a manager is held. IsAdmin asks the server for the signed-in
 * user's permissions on first use and caches the answer. ClearLoginInfo disposes the manager and
 * empties that cache, so the next IsAdmin read asks the server again.
 */
using System;
using System.Linq;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using System.Windows.Forms;
using Connectivity.Core.Exceptions;

namespace Connectivity.Application.FilestoreConsole
{
    public static class SecurityService
    {
        /// <summary>
        /// Null until a sign-in method succeeds; the Manager property hands out this same instance.
        /// </summary>
        private static WebServiceManager _manager = null;
        /// <summary>
        /// Tri-state cache for IsAdmin: null means not yet asked, or asked while nobody was signed
        /// in.
        /// </summary>
        private static bool? _isadmin = null;

        #region Public Methods

        public static void AnonInit()
        {
        }

        public static WebServiceManager Manager
        {
            get { return _manager; }
        }

        /// <summary>
        /// Signs in with windows security explorer service
        /// </summary>
        /// <param name="identities"></param>
        public static void WinAuthSignIn(ServerIdentities identities)
        {
            var credentials = new WinAuthCredentials(identities, null, null, LicensingAgent.Client);
            _manager = new WebServiceManager(credentials);
        }

        /// <summary>
        /// Sings in with Explorer credentials
        /// </summary>
        /// <param name="identities"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        public static void SignIn2(ServerIdentities identities, string userName, string password)
        {
            var credentials = new UserPasswordCredentials(identities, null, userName, password,  LicensingAgent.Client);
            _manager = new WebServiceManager(credentials);
        }

        /// <summary>
        /// Signs in with Autodesk ID credentials
        /// </summary>
        /// <param name="identities"></param>
        /// <param name="windowHandle"></param>
        public static string AutodeskIDSignIn(ServerIdentities identities, nint windowHandle)
        {
            //Prompt UI logic
            IAutodeskAccount account = AutodeskAccount.Login(windowHandle);

            //Login cancelled?
            if (account == null)
                throw new EncodableException(CommonErrCodes.UserCanceledAutodeskIDSignin);

            // Reached only when the login dialog returned an account; on cancel the exception
            // above leaves the current manager untouched.
            var credentials = new AutodeskAuthCredentials(identities, null, account, LicensingAgent.Client);
            _manager = new WebServiceManager(credentials);

            return account.AccountEmail;
        }

        public static void ClearLoginInfo()
        {
            if (_manager == null)
                return;

            // Dispose comes before nulling, and the admin cache is cleared too, so a later sign-in
            // starts with a fresh permission check.
            _manager.Dispose();
            _manager = null;
            _isadmin = null;
        }

        public static bool IsSignedIn
        {
            get { return _manager != null; }
        }

        public static bool IsAdmin
        {
            get
            {
                // When CheckAdminPermissions returns null because there is no manager, the cache
                // stays null, so a later read after sign-in still queries the server.
                if (_isadmin == null)
                    _isadmin = CheckAdminPermissions();

                // A null result (not signed in) reads as false.
                return _isadmin.GetValueOrDefault();
            }
        }

        private static bool? CheckAdminPermissions()
        {
            if (_manager == null)
                return null;

            // Looks up the permissions of the user tied to the current session and reports true
            // when any of them has Id 46.
            var perms = _manager!.AdminService.GetPermissionsByUserId(_manager.SecurityService.Session.User.Id);
            var containsAdmPerms = perms.Any((perm) =>
            {
                return (perm.Id == 46);
            });

            return containsAdmPerms;
        }
        #endregion
    }
}
