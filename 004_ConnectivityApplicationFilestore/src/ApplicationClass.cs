/*
 * Hosts the filestore server console inside the explorer framework. The constructor registers the
 * explorer object types and admin tabs, and Initialize loads the command configuration, drops all
 * product requirements and hooks the shell-loaded event. The first activation then signs in,
 * encrypts sensitive configuration and checks filestore permissions. The shell-loaded handler
 * builds context menus from the configuration loaded in Initialize, so Initialize must run before
 * the shell window loads. Filestore validation collects permission errors for each resource store
 * under impersonation and shows them together in one list.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.ServiceProcess;
using System.Windows.Forms;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using static Autodesk.DataManagement.Client.Framework.Vault.Library;
using Connectivity.Branding.Vault;
using Connectivity.Common;
using Connectivity.Common.Vault;
using Connectivity.Common.Windows;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Admin;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Vault;
using Connectivity.Request.Vault.Currency;
using Connectivity.Application.VaultBase;
using System.Security.Principal;
using Connectivity.Server.Common.Admin;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using static Autodesk.DataManagement.Client.Framework.Forms.Library;
using Autodesk.DataManagement.Client.Framework.Forms.Interfaces;
using System.Security.Cryptography.X509Certificates;
using Connectivity.Server.Common.Currency;
using VaultProduct = Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections.VaultProduct;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// Application object for the console. FilestoreConsoleApplication.Instance casts the shared
    /// CommonApp instance to this type, so that cast only succeeds when this class is the one
    /// installed.
    /// </summary>
    public class ApplicationClass : Connectivity.Explorer.Framework.ApplicationClass, IDisposable
	{
        /// <summary>
        /// Created in Initialize and exposed through VaultManager; it is null until Initialize has
        /// run.
        /// </summary>
        private VaultConnectionManager m_vaultConnectionManager;
        /// <summary>
        /// Assigned in Initialize; this class only holds the reference.
        /// </summary>
        private WebServiceEventHandlers m_eventHandlers;

        /// <summary>
        /// Types and admin tabs are registered here, before Initialize, so they exist when the
        /// admin tool and the navigation tree are built later. Title is then replaced by the
        /// localized name plus the year version.
        /// </summary>
        public ApplicationClass() : base("Northwind Filestore Server Console 2027")
		{
            HelpProductName = ConfigurationManager.AppSettings["helpProductName"];

            ExplorerTypeManager.Register(this, new AdminToolType());
            ExplorerTypeManager.Register(this, new MasterVaultType());
            ExplorerTypeManager.Register(this, new VaultType());
            ExplorerTypeManager.Register(this, new ManagementLogType());
            ExplorerTypeManager.Register(this, new LogGroupType());
            ExplorerTypeManager.Register(this, new LogFileType());

            AdminToolTabControl.TabManager.RegisterAdminTab(typeof(AdvancedSettingsPage));
            AdminToolTabControl.TabManager.RegisterAdminTab(typeof(Connectivity.ClientShared.VaultManager.NetworkSettingsPage));

            Title = GetApplicationTitle();
            base.ProductNameNoVersion = "Northwind Filestore Server Console";
		}       

        /// <summary>
        /// Joins the localized application name and the year-version text with one space;
        /// Initialize also uses it as the message box title.
        /// </summary>
        public static string GetApplicationTitle()
        {
            return GetApplicationName() + " " + NotLocalized.YearVersionWithPostfix;
        }

        public static string GetApplicationName()
        {
            return Strings.applicationName;
        }


        /// <summary>
        /// Base setup runs first. The command configuration resource must be loaded before
        /// ShellWindowLoaded fires, because the handler builds its menus from CommandConfiguration.
        /// All four product requirements are set to NotRequired before they are passed to the
        /// shared connection manager.
        /// </summary>
        public override void Initialize()
		{
			base.Initialize();
            RegisterCIPService(null);
            CommandConfiguration.LoadResourceConfiguration(System.Reflection.Assembly.GetExecutingAssembly(), "Connectivity.Application.FilestoreConsole.Configurations.CommandConfiguration.xml");
            m_vaultConnectionManager = new VaultConnectionManager();

            VaultProductRequirements reqs = new VaultProductRequirements();
            reqs.Collaboration.Requirement = VaultProduct.Requirements.NotRequired;
            reqs.Professional.Requirement = VaultProduct.Requirements.NotRequired;
            reqs.Vault.Requirement = VaultProduct.Requirements.NotRequired;
            reqs.Workgroup.Requirement = VaultProduct.Requirements.NotRequired;

            Autodesk.DataManagement.Client.Framework.Vault.Library.ConnectionManager.SetProductRequirements(reqs);
                        
            ShellWindowLoaded += ApplicationClass_ShellWindowLoaded;
            m_eventHandlers = new WebServiceEventHandlers();
            ApplicationConfiguration.CustomHelpProvider = new HelpProvider();
            ManagerMessageBox.MessageTitle = GetApplicationTitle();
        }


        /// <summary>
        /// Hands back whatever connection the shared VaultBase connection manager singleton
        /// currently holds; this class owns no connection of its own.
        /// </summary>
        public override Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections.Connection GetVdfConnection()
        {            
            return Connectivity.Application.VaultBase.ConnectionManager.Instance.Connection;
        }

        /// <summary>
        /// Attaches each menu id from the command configuration as the default context menu of one
        /// explorer object type. Each id must exist in the XML resource that Initialize loaded.
        /// </summary>
        private void ApplicationClass_ShellWindowLoaded(object sender, EventArgs e)
        {
            ExplorerContextMenu menu = CommandManager.CreateContextMenu(ExplorerForm, CommandConfiguration, "LogFile.ContextMenu");
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(LogFile), new ExplorerContextMenu[] { menu });

            menu = CommandManager.CreateContextMenu(ExplorerForm, CommandConfiguration, "Log.ContextMenu");
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(LogGroup), new ExplorerContextMenu[] { menu });
            
            menu = CommandManager.CreateContextMenu(ExplorerForm, CommandConfiguration, "VaultAdmin.ContextMenu");
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(AdminTool), new ExplorerContextMenu[] { menu });

            menu = CommandManager.CreateContextMenu(ExplorerForm, CommandConfiguration, "Vault.ContextMenu");
            CommonApp.Instance.ContextManager.CreateDefaultConfiguration(typeof(Vault), new ExplorerContextMenu[] { menu });
        }


        public VaultConnectionManager VaultManager
        {
            get { return m_vaultConnectionManager; }
        }

        protected override void OnApplicationExit(EventArgs e)
        {
            base.OnApplicationExit(e);
        }

        /// <summary>
        /// Runs when the shell first becomes active. It hides the preview panel, disposes the
        /// command and view bars, refreshes command states and then signs in. Encryption and the
        /// permission check come after sign-in, and both report their errors in message boxes
        /// instead of throwing.
        /// </summary>
        protected override void OnInitialActivate(EventArgs e)
        {
            base.OnInitialActivate(e);

            ExplorerForm.ExplorerPreviewPanel.Control.Visible = false;
            ExplorerForm.GetFrameworkBar(ExplorerForm.FrameworkBar.CommandBarLocation).Dispose();
            ExplorerForm.GetFrameworkBar(ExplorerForm.FrameworkBar.ViewBarLocation).Dispose();

            ExplorerForm.CommandManager.UpdateItems();
            VaultCommon.Initialize();

            SignInCommand signIn = new SignInCommand();
            signIn.Execute();

            EncryptSensitiveConfig();
            CheckFilestorePermissions();
        }

        public override void ShowAboutDialog()
        {
            FilestoreConsoleAboutForm form = new FilestoreConsoleAboutForm();
            form.ShowDialog();
        }

        /// <summary>
        /// Refreshes the navigation control and fills the status bar user panel only while that
        /// panel is still empty. With Windows authentication the panel shows the current Windows
        /// account. Otherwise it shows the stored admin login user, or empty text when there is
        /// none. The glyph shows the sign-in image when a login is stored and the sign-out image
        /// when it is not.
        /// </summary>
        void OnExplorerFormRefresh()
        {
            if (ExplorerForm != null && ExplorerForm.NavigationControl != null)
            {
                ExplorerForm.NavigationControl.RefreshControl();

                if (ExplorerForm.ExplorerStatusBar != null && ExplorerForm.ExplorerStatusBar.Panels != null && string.IsNullOrEmpty(ExplorerForm.ExplorerStatusBar.Panels.User.Text))
                {
                    if (ConfigUtil.Instance.VaultAdminLogin != null && ConfigUtil.Instance.VaultAdminLogin.AuthType.HasFlag(AuthType.Windows))
                        ExplorerForm.ExplorerStatusBar.Panels.User.Text = (WindowsIdentity.GetCurrent() != null) ? WindowsIdentity.GetCurrent().Name : string.Empty;
                    else
                        ExplorerForm.ExplorerStatusBar.Panels.User.Text = (ConfigUtil.Instance.VaultAdminLogin != null) ? ConfigUtil.Instance.VaultAdminLogin.User : string.Empty;

                    ExplorerForm.ExplorerStatusBar.Panels.User.Glyph = (ConfigUtil.Instance.VaultAdminLogin != null) ? FrameworkImages.GetImage(FrameworkImages.ImageIds16.SignIn) : FrameworkImages.GetImage(FrameworkImages.ImageIds16.SignOut);
                }
            }
        }

        /// <summary>
        /// Replaces the navigation pane's content with a single group holding one tree panel, built
        /// from the AdminTool type's tree node provider. The pane is detached first and reattached
        /// once the group is rebuilt. The user panel is read before the rebuild; if it is null, the
        /// text and glyph are left untouched.
        /// </summary>
        protected internal void OnApplicationSignIn()
        {
            TextPanel userTextPanel = ExplorerForm.ExplorerStatusBar.Panels.User;
            ExplorerForm.ExplorerNavPanel.SetExplorerControl(null, null);
            ExplorerForm.NavigationControl.RemoveAllGroups();
            var group = ExplorerForm.NavigationControl.AddGroup("ConsoleFoldersGroup", string.Empty, null);

            IExplorerObjectType type = ExplorerTypeManager[typeof(AdminTool)];
            var control = new ExplorerTreeView(type.TreenodeProvider);
            group.AddPanel("ConsoleTreePanel", control, string.Empty, int.MaxValue, 75);
            control.Activate(null);

            ExplorerForm.ExplorerNavPanel.SetExplorerControl(ExplorerForm.NavigationControl, null);
            ExplorerForm.NavigationControl.Visible = true;

            if (userTextPanel == null)
                return;

            if (ConfigUtil.Instance.VaultAdminLogin != null && ConfigUtil.Instance.VaultAdminLogin.AuthType.HasFlag(AuthType.Windows))
                userTextPanel.Text = (WindowsIdentity.GetCurrent() != null) ? WindowsIdentity.GetCurrent().Name : string.Empty;
            else
                userTextPanel.Text = (ConfigUtil.Instance.VaultAdminLogin != null) ? ConfigUtil.Instance.VaultAdminLogin.User : string.Empty;

            userTextPanel.Glyph = (ConfigUtil.Instance.VaultAdminLogin != null) ? FrameworkImages.GetImage(FrameworkImages.ImageIds16.SignIn) : FrameworkImages.GetImage(FrameworkImages.ImageIds16.SignOut);
        }

        protected internal void OnApplicationSignOut()
        {
        }


        /// <summary>
        /// A large enough environment change deletes the saved window layout and the dialog
        /// locations and clears the preferences. A library change deletes the saved menu and
        /// toolbar layout. Each delete has its own empty catch, so a missing or locked file does
        /// not stop the resets that follow.
        /// </summary>
        protected override void OnProductVersionChanged(ApplicationClass.VersionChangeInfo versionchangeinfo)
        {
            base.OnProductVersionChanged(versionchangeinfo);

            if (versionchangeinfo.Changes >= (versionchangeinfo.VersionChanges.EnvironmentMajor | versionchangeinfo.VersionChanges.EnvironmentMinor))
            {
                // Force reset all saved layouts
                try
                {
                    File.Delete(ExplorerForm.GetPersistentWindowLayoutName(this));
                }
                catch { }
                ApplicationPreferences.Clear();
                try
                {
                    File.Delete(DialogLocationSettings._DialogLocationSettings.GetPersistentFileName());
                }
                catch { }
            }

            if (versionchangeinfo.Changes >= (versionchangeinfo.VersionChanges.LibraryMajor | versionchangeinfo.VersionChanges.LibraryMinor))
            {
                // Force reset menu and toolbar since they possibly have changed.

                try
                {
                    File.Delete(ExplorerForm.GetPersistentMenuName(this));
                }
                catch { }
            }
        }


        /// <summary>
        /// Shows one dialog listing every validation error. If validation throws, the exception is
        /// shown instead and the list stays null, so no list dialog appears.
        /// </summary>
        private void CheckFilestorePermissions()
        {
            VaultErrorObject[] filestoreValidationErrors = null;
            try
            {
                filestoreValidationErrors = ValidateFilestores();
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
            }
            if (filestoreValidationErrors != null && filestoreValidationErrors.Length > 0)
            {
                ErrorListForm form = new ErrorListForm(filestoreValidationErrors, Resource.ResourceUtil.GetString("knowledgeVaultVerifyFailed"), Resource.ResourceUtil.GetString("vaultVerifyFailedTitle"));
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Concatenates the errors from each store returned by SiteService.GetResourceStores(true);
        /// with no stores the result is an empty array.
        /// </summary>
        private VaultErrorObject[] ValidateFilestores()
        {
            List<VaultErrorObject> errors = new List<VaultErrorObject>();
                                    
            foreach (ResourceStore store in SiteService.GetResourceStores(true))
            {
                errors.AddRange(ValidateFilestore(store));
            }
            return errors.ToArray();
        }

        /// <summary>
        /// Logs in the impersonated user before validating the store's NTFS root, and logs out in
        /// finally so impersonation ends even when validation throws. The Select is deferred, but
        /// the list it reads is already filled, so wrapping the errors does not depend on
        /// impersonation.
        /// </summary>
        private IEnumerable<VaultErrorObject> ValidateFilestore(ResourceStore store)
        {
            ArrayList vaultErrors = new ArrayList();

            try
            {
                ImpersonateUser.Instance.Login();
                PermissionValidator pv = new VaultErrorPermissionValidator(store.VaultName, store.NTFSRoot);
                pv.Validate(vaultErrors);
            }
            finally
            {
                ImpersonateUser.Instance.Logout();
            }

            return vaultErrors.Cast<VaultError>().Select((VaultError ve) => new VaultErrorObject(ve));
        }

        /// <summary>
        /// A failure here is written in full to the message log and its message is shown to the
        /// user; startup then continues.
        /// </summary>
        private static void EncryptSensitiveConfig()
        {
            try
            {
                ConfigService.EncryptSensitiveSections();
            }
            catch (Exception ex)
            {
                ManagerMessageBox.WriteLine(ex.ToString());
                ManagerMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Offers help only for the change-vault-password dialog; every other help id returns
        /// false.
        /// </summary>
        private class HelpProvider : ICustomHelpProvider
        {
            public bool CanShowHelp(string helpId, object helpContext)
            {
                if (helpId == HelpIds.ChangeVaultPasswordDialog)
                {
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Maps that dialog's id to its topic page. The older HelpRequested callback is
            /// preferred, with HelpRequested_New and the product name as fallback. Nothing happens
            /// when neither callback is set or the id is unknown.
            /// </summary>
            public void ShowHelp(string helpId, object helpContext)
            {
                if (CommonApp.Instance.HelpRequested == null && CommonApp.Instance.HelpRequested_New == null)
                    return;

                string dialogHelpTopicId = null;
                if (helpId == HelpIds.ChangeVaultPasswordDialog)
                    dialogHelpTopicId = "ID_USERCHANGEVAULTPASSWORD.htm";

                if (dialogHelpTopicId != null)
                {
                    if (CommonApp.Instance.HelpRequested != null)
                        CommonApp.Instance.HelpRequested(null, new System.Drawing.Point(0, 0), CommonApp.Instance.DialogHelpNamespace, dialogHelpTopicId);
                    else if (CommonApp.Instance.HelpRequested_New != null)
                        CommonApp.Instance.HelpRequested_New(CommonApp.Instance.HelpProductName, dialogHelpTopicId);
                }
            }
        }
        #region IDisposable Members
        bool disposed = false;
        public void Dispose()
		{
		    Dispose(true);
		    GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing)
		{
            if (!disposed)
            {
                
            }

            disposed = true;
		}
		#endregion
	}
}
