using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Connectivity.Application.FilestoreConsole;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Vault.Currency;
using Xunit;

using ConsoleApplication = Connectivity.Application.FilestoreConsole.ApplicationClass;
using SecurityService = Connectivity.Application.FilestoreConsole.SecurityService;
using Vault = Connectivity.Application.FilestoreConsole.Vault;

namespace Connectivity.Tests
{
    /// <summary>Part 004: the file-store console's start, sign-in, site, refresh and reports.</summary>
    [Collection("VaultServer")]
    public class FilestoreConsoleTests : IDisposable
    {
        /// <summary>
        /// Sign-in state and the kept admin login are static. Clearing them keeps one test's login
        /// from leaking into the next test of the collection.
        /// </summary>
        public void Dispose()
        {
            SecurityService.ClearLoginInfo();
            ConfigUtil.Instance.VaultAdminLogin = null;
        }

        private static ServerIdentities Server
        {
            get { return WebServiceManager.GetServerIdentities("localhost"); }
        }

        private static string Text(Control control, string field)
        {
            // GetField returns null for an unknown name, so renaming the control's field turns
            // this into a NullReferenceException.
            return ((Control)control.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control)).Text;
        }

        [Fact]
        public void StartRegistersTheObjectTypesAndTheContextMenus()
        {
            var app = new ConsoleApplication();
            app.Initialize();

            Assert.IsType<VaultType>(app.ExplorerTypeManager[typeof(Vault)]);
            Assert.IsType<AdminToolType>(app.ExplorerTypeManager[typeof(AdminTool)]);
            using (var form = new ExplorerForm(app))
            {
                Assert.Contains(form.MainMenuStrip.Items.Cast<ToolStripItem>(), i => i.Text == "&Tools");
                var vaultMenu = CommandManager.CreateContextMenu(form, app.CommandConfiguration, "Vault.ContextMenu");
                Assert.Contains(vaultMenu.Menu.Items.Cast<ToolStripItem>(), i => i.Text == "Enable File Store");
            }
        }

        [Fact]
        public void TheShellHasNoPropertyPane()
        {
            var app = new ConsoleApplication();
            app.Initialize();
            using (var form = new ExplorerForm(app))
                Assert.Null(DialogScript.Field<PropertyPane>(form, "m_propertyPane").Parent);
        }

        [Fact]
        public void SignInRefusesAWrongPasswordAndAUserWithoutTheAdministratorPermission()
        {
            var ex = Assert.Throws<Exception>(() => SecurityService.SignIn2(Server, "Administrator", "wrong"));
            // The server reports a wrong password as error code 154.
            Assert.Equal(154, ManagerMessageBox.ParseErrorCode(ex));
            Assert.Equal("The user name or password is incorrect.", ManagerMessageBox.ParseErrorMessage(ex));

            // The last argument is false, which creates a user without the administrator
            // permission. Sign-in succeeds, but IsAdmin stays false.
            VaultServerFixture.AddUser("designer", "secret", false);
            SecurityService.SignIn2(Server, "designer", "secret");
            Assert.True(SecurityService.IsSignedIn);
            Assert.False(SecurityService.IsAdmin);
        }

        [Fact]
        public void RefreshSignsInAgainWithTheKeptLogin()
        {
            new ConsoleApplication();
            SecurityService.SignIn2(Server, "Administrator", "");
            SiteService.AddCurrentSite("localhost", SecurityService.Manager.AuthService.Session);
            // After this, only the kept login in ConfigUtil remains. Being signed in after the
            // refresh shows that it signed in with that login.
            SecurityService.ClearLoginInfo();
            ConfigUtil.Instance.VaultAdminLogin = new LoginInfo("Administrator", "", false, AuthType.Standard);

            new RefreshCommand().OnExecute(new ExplorerCommandContext(new ExplorerSelectionSet(), new ExplorerSelectionSet()));

            Assert.True(SecurityService.IsSignedIn);
            Assert.True(SecurityService.IsAdmin);
        }

        [Fact]
        public void TheJoinedSiteReportsItsVaultsAndTheirFiles()
        {
            SecurityService.SignIn2(Server, "Administrator", "");
            SiteService.AddCurrentSite("localhost", SecurityService.Manager.AuthService.Session);
            var store = SiteService.GetResourceStores(false).Single(s => s.VaultName == "Vault");
            // Together 3000 + 72 = 3072 bytes, which the site shows as "3 KB".
            System.IO.File.WriteAllBytes(Path.Combine(store.NTFSRoot, "a.dat"), new byte[3000]);
            System.IO.File.WriteAllBytes(Path.Combine(store.NTFSRoot, "b.dat"), new byte[72]);

            var site = new AdminTool();
            var vault = (Vault)site.MasterVault.GetChildren()[0];
            Assert.Equal(1, site.MasterVault.ChildrenCount);
            Assert.Equal(1, site.MasterVault.VaultEnabledCount);
            Assert.Equal(3072, site.MasterVault.TotalFilestoreSize);
            Assert.Equal(2, vault.LocalFilestoreCount);
            Assert.Equal("Administrator", vault.CreatedBy);

            using (var report = new AdminReportControl())
            {
                ((IExplorerControl)report).Activate(site);
                Assert.Equal("localhost", Text(report, "m_admsVal"));
                Assert.Equal("1", Text(report, "m_vaultEnabledCountVal"));
                Assert.Equal("3 KB", Text(report, "m_totalFilestoreSizeVal"));
            }
            using (var report = new VaultViewReportControl())
            {
                ((IExplorerControl)report).Activate(vault);
                Assert.Equal(store.NTFSRoot, Text(report, "m_filestoreVal"));
                Assert.Equal("2", Text(report, "m_filestoreNumVal"));
            }

            // Re-enabled at the same root afterwards so that later tests in the collection find
            // the vault as before.
            SiteService.DisableVault(store.VaultGuid);
            site.RefreshState();
            Assert.Equal(0, site.MasterVault.VaultEnabledCount);
            Assert.False(((Vault)site.MasterVault.GetChildren()[0]).IsVaultEnabled);
            SiteService.EnableVault(store.VaultGuid, store.NTFSRoot, Connectivity.Server.Common.Currency.SiteValidation.ValidatePath, null);
        }
    }
}
