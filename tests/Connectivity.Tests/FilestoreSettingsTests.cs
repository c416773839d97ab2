using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServicesTools;
using Connectivity.Application.FilestoreConsole;
using Connectivity.Common;
using Connectivity.Core.Objects;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common.Common;
using Xunit;

using ConsoleApplication = Connectivity.Application.FilestoreConsole.ApplicationClass;
using SecurityService = Connectivity.Application.FilestoreConsole.SecurityService;

namespace Connectivity.Tests
{
    /// <summary>Part 004: the console's advanced settings and its log browser.</summary>
    [Collection("VaultServer")]
    public class FilestoreSettingsTests : IDisposable
    {
        private readonly ConsoleApplication m_application = new ConsoleApplication();

        public FilestoreSettingsTests()
        {
            SecurityService.SignIn2(WebServiceManager.GetServerIdentities("localhost"), "Administrator", "");
            SiteService.AddCurrentSite("localhost", SecurityService.Manager.AuthService.Session);
        }

        public void Dispose()
        {
            // The account is written to the configuration and also held by ImpersonateUser, so
            // both are reset.
            using (var writer = new ConfigWriter())
                ConfigServiceUtil.SetImpersonatingUser(writer, new ImpersonatingUser(string.Empty, string.Empty));
            ImpersonateUser.Instance.ResetUserInfo();
            SecurityService.ClearLoginInfo();
            m_application.Dispose();
        }

        private static T Field<T>(object owner, string name)
        {
            return DialogScript.Field<T>(owner, name);
        }

        [Fact]
        public void AdvancedSettingsAreWrittenToBothConfigurationsAndReadBackWithinTheirLimits()
        {
            // With no answers, any window that opens is cancelled and recorded. Seen being empty
            // proves that none opened.
            using (var script = new DialogScript())
            {
                using (var form = new AdvancedSettingsForm())
                {
                    var server = Field<DevExpress.XtraEditors.SpinEdit>(form, "m_serverSpinEdit");
                    // The server log's day count spin is limited to 6–99.
                    Assert.Equal(6, server.Properties.MinValue);
                    Assert.Equal(99, server.Properties.MaxValue);

                    Field<TextBox>(form, "m_textBoxImpersonationUserName").Text = "root";
                    Field<TextBox>(form, "m_textBoxImpersonationPassword").Text = "pw";
                    Field<TextBox>(form, "m_textBoxConnectionTimeout").Text = "300";
                    Field<CheckBox>(form, "m_limitServerLogNumber").Checked = true;
                    server.Value = 14;
                    // a console log kept for ever
                    Field<CheckBox>(form, "m_limitConsoleLogNumber").Checked = false;
                    // the account's password is the system's to check; the rest of OK follows
                    Assert.True((bool)typeof(AdvancedSettingsForm).GetMethod("UpdateServerSettings", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null));
                }
                Assert.Empty(script.Seen);
            }

            // Read back through the configuration service, then through a new form.
            Assert.Equal("root", ConfigService.GetImpersonatingUser().UserName);
            using (var form = new AdvancedSettingsForm())
            {
                Assert.Equal("root", Field<TextBox>(form, "m_textBoxImpersonationUserName").Text);
                Assert.Equal("pw", Field<TextBox>(form, "m_textBoxImpersonationPassword").Text);
                Assert.Equal("300", Field<TextBox>(form, "m_textBoxConnectionTimeout").Text);
                Assert.True(Field<CheckBox>(form, "m_limitServerLogNumber").Checked);
                Assert.Equal(14, Field<DevExpress.XtraEditors.SpinEdit>(form, "m_serverSpinEdit").Value);
            }
            // off is kept as -1 (Mono reads the program's own configuration again only at the next start)
            var console = (IDictionary)System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).GetSection("connectivity.server.common/logging");
            // The limit box was cleared, so the console configuration stores "-1".
            Assert.Equal("-1", console["keepnumberdays"]);
        }

        [Fact]
        public void TheImpersonationAccountMustSignInWithItsSystemPassword()
        {
            // A wrong password and an unknown account both throw Win32Exception.
            Assert.Throws<Win32Exception>(() => ImpersonateUser.Instance.Login("root", "not the password"));
            Assert.Throws<Win32Exception>(() => ImpersonateUser.Instance.Login("no-such-account", "pw"));
            // Failed logins leave the process running as its own user.
            Assert.Equal(Environment.UserName, System.Security.Principal.WindowsIdentity.GetCurrent().Name);
        }

        [Fact]
        public void APasswordThePolicyRefusesIsChangedInADialogWhoseHelpIsTheConsoles()
        {
            m_application.Initialize();
            VaultServerFixture.AddUser("shortpw", "abc", true);
            // With a minimum length of 8, "abc" is refused, while "long enough" (11 characters)
            // passes. The finally block resets the policy even if an assertion fails.
            VaultServerFixture.SetPasswordPolicy(8);
            try
            {
                var ex = Assert.Throws<Exception>(() => SecurityService.SignIn2(WebServiceManager.GetServerIdentities("localhost"), "shortpw", "abc"));
                var provider = Autodesk.DataManagement.Client.Framework.Vault.Forms.Settings.CustomUIExceptionRegistration.GetProvider(
                    Autodesk.DataManagement.Client.Framework.Vault.VaultServiceErrorException.CreateLegacyCustomVaultServiceErrorException(Connectivity.ClientShared.VaultManager.ManagerMessageBox.ParseErrorCode(ex)));
                // The dialog takes the server and user from the exception's Data.
                ex.Data["ServerName"] = "localhost";
                ex.Data["UserName"] = "shortpw";

                DialogResult result = DialogResult.None;
                var script = new DialogScript(form =>
                {
                    // The text boxes sit one container deep, in the order old password, new
                    // password, confirmation.
                    TextBox[] boxes = form.Controls.Cast<Control>().SelectMany(c => c.Controls.OfType<TextBox>()).ToArray();
                    boxes[0].Text = "abc";
                    boxes[1].Text = boxes[2].Text = "long enough";
                    // after this answer, so that the help's message box is answered in turn
                    form.BeginInvoke((Action)(() =>
                    {
                        form.Controls.OfType<Button>().Single(b => b.Text == "Help").PerformClick();
                        form.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                    }));
                }, DialogScript.Answer(DialogResult.OK));
                using (script)
                    provider.HandleException(ex, ref result);
                Assert.Equal(DialogResult.OK, result);
                Assert.Equal(new[] { "ChangePasswordDialog", "The help topic 'ID_USERCHANGEVAULTPASSWORD.htm' is not installed." }, script.Seen);
                // Signing in with the new password shows that it was changed.
                SecurityService.SignIn2(WebServiceManager.GetServerIdentities("localhost"), "shortpw", "long enough");
            }
            finally
            {
                VaultServerFixture.SetPasswordPolicy(0);
            }
        }

        [Fact]
        public void ALogGroupListsTheNewestFiveAndShowsFiveMoreUpToFifteen()
        {
            Connectivity.Core.Objects.LogFile log = ConfigService.GetServerLog();
            Directory.CreateDirectory(Path.GetDirectoryName(log.BaseName));
            // Seventeen dated files, from yesterday back to 17 days ago, plus one whose name is
            // not a date.
            for (int day = 1; day <= 17; day++)
                System.IO.File.WriteAllText(log.BaseName + DateTime.Today.AddDays(-day).ToString(log.DateFormat) + log.Extension, "day " + day);
            System.IO.File.WriteAllText(log.BaseName + "-notadate" + log.Extension, "not a log of a day");

            var management = (IExplorerTreenode)new AdminTool().GetChildren().Cast<IExplorerTreenode>().Single(n => n.DisplayName == "Management");
            IExplorerTreenode group = management.GetChildren().Cast<IExplorerTreenode>().Single(n => n.DisplayName == "Server Log");
            var showMore = new ShowMoreCommand();
            var context = new ExplorerCommandContext(new ExplorerSelectionSet(group), new ExplorerSelectionSet(group));
            var state = new ExplorerCommand.CommandState();
            foreach (int shown in new[] { 5, 10, 15 })
            {
                group.RefreshState();
                var names = group.GetChildren().Cast<IExplorerTreenode>().Select(n => n.DisplayName).ToList();
                Assert.Equal(shown, names.Count);
                Assert.Equal("Today's log (" + DateTime.Today.ToShortDateString() + ")", names[0]);
                // The list holds today's log plus shown − 1 earlier days. For example, with 5
                // shown, the last is today − 4.
                Assert.Equal("Log of " + DateTime.Today.AddDays(1 - shown).ToShortDateString(), names.Last());
                showMore.OnUpdate(context, ref state);
                // Show more is disabled once 15 logs are listed.
                Assert.Equal(shown < 15, state.Enabled);
                showMore.OnExecute(context);
            }
            group.RefreshState();
            // Even with 17 dated files older than today, the list stops at 15.
            Assert.Equal(15, group.GetChildren().Count);
        }
    }
}
