/*
 * Signs the administrator in. When no local site is configured, it first asks whether to add or
 * join a site and ends the process if the user declines. Signin shows the sign-in form, pre-filled
 * with the stored user name and authentication type, and saves both back only on OK. A failed or
 * cancelled sign-in clears the stored login and sets a flag that makes later runs return at once.
 * The menu variant clears that flag before running the base logic and then refreshes the views.
 */
using Autodesk.DataManagement.Client.Framework.Forms.Services;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Vault.Currency;
using Connectivity.Server.Common.Util;
using Autodesk.DataManagement.Client.Framework.Forms;
using System.Windows.Forms;
using Autodesk.DataManagement.Client.Framework.Forms.Currency;

namespace Connectivity.Application.FilestoreConsole
{
    public class SignInCommand : ExplorerCommand
    {
        #region Public Constants

        /// <summary>
        /// Preference keys; every one is read and written under the Login category.
        /// </summary>
        public const string USERNAME = "User";
        public const string CATEGORY = @"\Login";
        public const string AUTHENTICATIONTYPE = "SelectedAuthenticationType";

        #endregion

        #region Constructors

        public SignInCommand() { }

        #endregion

        #region Public Methods

        public override void OnExecute(ExplorerCommandContext context)
        {
            if (context == null)
            {
                return;
            }

            // Once the user has cancelled a sign-in, automatic runs do nothing until the flag is
            // cleared again, as the menu command does.
            if (ConfigUtil.Instance.UserCancelledADMSLogin)
            {
                return;
            }

            // If there is no local configuration than prompt user if they want to add or join a new site.
            if (!LocalSiteConfiguration.Instance.IsConfigured)
            {
                if (DialogResult.No == ManagerMessageBox.Show(Strings.addsitePrompt,
                    ButtonConfiguration.YesNo, false))
                {
                    // The user doesn't want to join a site, so shut down the AVFS console.
                    FilestoreConsoleApplication.KillProcess_UseThisMethodWithCaution();
                }
            }
            try
            {
                // show login client
                if (Signin() != DialogResult.OK)
                {
                    // Clearing both the stored admin login and the service's login info keeps the
                    // console from acting on a partial sign-in.
                    ConfigUtil.Instance.VaultAdminLogin = null;
                    SecurityService.ClearLoginInfo();

                    ConfigUtil.Instance.UserCancelledADMSLogin = true;
                }
            }
            finally
            {
                // In finally, so the application's sign-in handler runs whether sign-in succeeded,
                // was cancelled or threw.
                var app = FilestoreConsoleApplication.Instance;
                app.OnApplicationSignIn();
            }

        }


        internal static DialogResult Signin(bool reconfigure = false)
        {
            // The form is disposed when the using block ends, after its values have been read and
            // saved.
            using (SignInForm signin = new SignInForm(reconfigure))
            {
                // Falls back to the adminProp resource string and authentication type value 1 when
                // nothing is stored yet.
                signin.UserName = AppPreferences.Get(CATEGORY, USERNAME, Resource.ResourceUtil.GetString("adminProp"));
                signin.AuthenticationType = (AuthType)AppPreferences.Get(CATEGORY, AUTHENTICATIONTYPE, 1);

                DialogResult result = signin.ShowDialog();
                if (result == DialogResult.OK)
                {
                    // Preferences are written only on OK, so a cancelled dialog keeps the previous
                    // values.
                    AppPreferences.Set(CATEGORY, USERNAME, signin.UserName);
                    AppPreferences.Set(CATEGORY, AUTHENTICATIONTYPE, (int)signin.AuthenticationType);
                }
                return result;
            }
        }


        public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
        {
            if (context == null || commandState == null)
            {
                return;
            }

            commandState.Visible = true;
            commandState.Enabled = false;
            // The sign-in item is enabled only while no user is signed in.
            commandState.Enabled = !SecurityService.IsSignedIn;
        }

        private static IApplicationPreferencesService AppPreferences
        {
            get
            {
                return Autodesk.DataManagement.Client.Framework.Forms.Library.ApplicationPreferences;
            }
        }
        #endregion
    }

    /// <summary>
    /// Derived class so that user can open the login dialog from the menu
    /// </summary>
    public class SignInFromMenuCommand : SignInCommand
    {
        #region Public Methods

        public override void OnExecute(ExplorerCommandContext context)
        {
            // Clearing the flag first stops the base command from returning early, so an explicit
            // menu choice always shows the dialog. The refresh runs after the base command
            // returns.
            ConfigUtil.Instance.UserCancelledADMSLogin = false;
            base.OnExecute(context);
            CommandUtil.CommonUtil.RefreshNavigationTreeAndViews();
        }

        #endregion
    }
}
