using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Connectivity.Application.FilestoreConsole;
using Connectivity.Common;
using Connectivity.Core.Objects;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common.Common;
using Connectivity.Server.Common.Currency;
using Xunit;

using ConsoleApplication = Connectivity.Application.FilestoreConsole.ApplicationClass;
using SecurityService = Connectivity.Application.FilestoreConsole.SecurityService;
using Vault = Connectivity.Application.FilestoreConsole.Vault;

namespace Connectivity.Tests
{
    /// <summary>
    /// Answers, in turn, the modal windows that the code under test opens on the test's thread, as
    /// a user would; the progress window is left to close itself.
    /// </summary>
    internal sealed class DialogScript : IDisposable
    {
        private readonly Queue<Action<Form>> m_answers;
        private readonly HashSet<Form> m_answered = new HashSet<Form>();
        /// <summary>
        /// A Windows Forms timer ticks on the thread's message loop, which a modal window keeps
        /// pumping. Answers therefore run while ShowDialog blocks the test.
        /// </summary>
        private readonly Timer m_timer = new Timer { Interval = 100 };

        public DialogScript(params Action<Form>[] answers)
        {
            m_answers = new Queue<Action<Form>>(answers);
            m_timer.Tick += (sender, e) =>
            {
                // This picks the most recently opened visible modal window.
                Form top = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && f.Modal && !(f is CommonProgressDlg));
                // A window stays open for a few ticks after it is answered, so each form is
                // answered only once.
                if (top == null || !m_answered.Add(top))
                    return;
                // Message boxes keep their text in the private field msgbox_text. Other windows
                // are recorded by type name.
                FieldInfo text = top.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                Seen.Add(text != null ? (string)text.GetValue(top) : top.GetType().Name);
                (m_answers.Count > 0 ? m_answers.Dequeue() : Answer(DialogResult.Cancel))(top);
            };
            m_timer.Start();
        }

        /// <summary>The message of each message box and the type name of each other window, in order.</summary>
        public List<string> Seen { get; } = new List<string>();

        public static Action<Form> Answer(DialogResult result)
        {
            // Setting DialogResult on a modal form closes it with that result.
            return form => form.DialogResult = result;
        }

        /// <summary>Types the text into the dialog's text box and clicks its button.</summary>
        public static Action<Form> Enter(string textBox, string text, string button)
        {
            return form =>
            {
                Field<TextBox>(form, textBox).Text = text;
                Field<Button>(form, button).PerformClick();
            };
        }

        public static T Field<T>(object owner, string name)
        {
            // Reads a private instance field. An unknown name fails with a NullReferenceException,
            // because GetField returns null.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        public void Dispose()
        {
            // After disposal, windows are no longer answered or recorded.
            m_timer.Dispose();
        }
    }

    /// <summary>Part 004: the file-store jobs of the console, on a store that holds files.</summary>
    [Collection("VaultServer")]
    public class FilestoreJobsTests : IDisposable
    {
        private readonly ConsoleApplication m_application = new ConsoleApplication();
        private readonly ResourceStore m_store;

        public FilestoreJobsTests()
        {
            // Each test gets a new instance, so every test signs in and joins the site afresh.
            SecurityService.SignIn2(WebServiceManager.GetServerIdentities("localhost"), "Administrator", "");
            SiteService.AddCurrentSite("localhost", SecurityService.Manager.AuthService.Session);
            m_store = SiteService.GetResourceStores(false).Single(s => s.VaultName == "Vault");
        }

        public void Dispose()
        {
            SecurityService.ClearLoginInfo();
            m_application.Dispose();
        }

        private Vault VaultNode()
        {
            // A new AdminTool reads the vault's current state. A node taken before a command would
            // be stale.
            var site = new AdminTool();
            return (Vault)site.MasterVault.GetChildren().Cast<Vault>().Single(v => v.Name == "Vault");
        }

        private static ExplorerCommandContext Selecting(Vault vault)
        {
            return new ExplorerCommandContext(new ExplorerSelectionSet(vault), new ExplorerSelectionSet(vault));
        }

        /// <summary>Makes the folder unwritable, for root too (which file modes do not stop).</summary>
        private static void SetWritable(string folder, bool writable)
        {
            // WaitForExit makes sure the flag is set or cleared before the next step runs. The
            // attribute needs sufficient privileges to change.
            Process.Start("chattr", (writable ? "-i " : "+i ") + folder).WaitForExit();
        }

        private static string UploadFile(WebServiceManager manager, string name, byte[] contents)
        {
            byte[] ticket = manager.FilestoreService.UploadFilePart(null, contents);
            return manager.DocumentService.AddUploadedFile(manager.DocumentService.GetFolderRoot().Id, name, "", new ByteArray { Bytes = ticket }).Name;
        }

        [Fact]
        public void TheIdentitySectionIsEncryptedAtStartAndItsAccountStillReadsBack()
        {
            using (var writer = new ConfigWriter())
                ConfigServiceUtil.SetImpersonatingUser(writer, new ImpersonatingUser("vaultsvc", "Secret1"));
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VaultServer", "web.config");
            Assert.Contains("userName=\"vaultsvc\"", System.IO.File.ReadAllText(file));

            ConfigService.EncryptSensitiveSections();
            string encrypted = System.IO.File.ReadAllText(file);
            Assert.Contains("<CipherValue>", encrypted);
            Assert.DoesNotContain("vaultsvc", encrypted);
            Assert.True(ConfigServiceUtil.AreSectionsEncrypted(new[] { "system.web/identity" }));

            // another change of the server's settings keeps the section protected and readable
            ConfigService.SetServerLogRetention(12);
            Assert.DoesNotContain("vaultsvc", System.IO.File.ReadAllText(file));
            ImpersonatingUser account = ConfigService.GetImpersonatingUser();
            Assert.Equal("vaultsvc", account.UserName);
            Assert.Equal("Secret1", account.Password);
            Assert.Equal(12, ConfigService.GetServerLog().KeepFor);

            // Empties the account again so that the other tests see no impersonation.
            using (var writer = new ConfigWriter())
                ConfigServiceUtil.SetImpersonatingUser(writer, new ImpersonatingUser(string.Empty, string.Empty));
        }

        [Fact]
        public void TheStartCheckListsAStoreFolderThatIsMissingOrCannotBeWritten()
        {
            // The start check is private and is reached by reflection.
            MethodInfo check = typeof(ConsoleApplication).GetMethod("CheckFilestorePermissions", BindingFlags.NonPublic | BindingFlags.Instance);
            string moved = m_store.NTFSRoot + ".away";
            // The folder is moved away to make it missing, and moved back before the second check.
            Directory.Move(m_store.NTFSRoot, moved);
            var missing = new DialogScript(form =>
            {
                Assert.Equal(new object[] { "Vault Vault: the file store folder " + m_store.NTFSRoot + " does not exist." },
                    DialogScript.Field<ListBox>(form, "m_errorsListBox").Items.Cast<object>());
                form.DialogResult = DialogResult.OK;
            });
            using (missing)
                check.Invoke(m_application, null);
            Directory.Move(moved, m_store.NTFSRoot);

            SetWritable(m_store.NTFSRoot, false);
            var unwritable = new DialogScript(form =>
            {
                Assert.Equal(new object[] { "Vault Vault: the file store folder " + m_store.NTFSRoot + " cannot be written." },
                    DialogScript.Field<ListBox>(form, "m_errorsListBox").Items.Cast<object>());
                form.DialogResult = DialogResult.OK;
            });
            using (unwritable)
                check.Invoke(m_application, null);
            SetWritable(m_store.NTFSRoot, true);
            // Each check opened exactly one window, and both were the error list.
            Assert.Equal(new[] { "ErrorListForm" }, missing.Seen.Concat(unwritable.Seen).Distinct());
        }

        [Fact]
        public void DisablingThenEnablingAVaultChangesItsStateIconAndCommand()
        {
            var command = new EnableAndDisableVaultCommand();
            var state = new ExplorerCommand.CommandState();
            command.OnUpdate(Selecting(VaultNode()), ref state);
            Assert.True(state.Checked);

            // Yes confirms the disable, and OK closes the message that follows.
            using (var script = new DialogScript(DialogScript.Answer(DialogResult.Yes), DialogScript.Answer(DialogResult.OK)))
            {
                command.OnExecute(Selecting(VaultNode()));
                Assert.Equal(new[] { "Disable the file store of this vault at site " + Environment.MachineName + "?", "The file store of the vault was disabled." }, script.Seen);
            }
            Vault vault = VaultNode();
            Assert.False(vault.IsVaultEnabled);
            Assert.Equal("16.VaultIconDisabledFilestore", vault.GetImage().Key);
            command.OnUpdate(Selecting(vault), ref state);
            Assert.False(state.Checked);

            // the store folder cannot be written: the vault is enabled at the folder then chosen
            string chosen = Path.Combine(Path.GetDirectoryName(m_store.NTFSRoot), "Chosen");
            // With the store unwritable, enabling first asks for a folder (SetFilestorePathForm
            // below).
            SetWritable(m_store.NTFSRoot, false);
            var enable = new DialogScript(
                DialogScript.Enter("m_filestoreTextBox", chosen, "m_okButton"),
                DialogScript.Answer(DialogResult.OK), DialogScript.Answer(DialogResult.OK));
            using (enable)
                command.OnExecute(Selecting(VaultNode()));
            SetWritable(m_store.NTFSRoot, true);
            Assert.Equal(new[] { "SetFilestorePathForm", "The file store is replicated on weekdays at midnight.", "The file store of the vault was enabled." }, enable.Seen);
            vault = VaultNode();
            Assert.True(vault.IsVaultEnabled);
            Assert.Equal(chosen, vault.NTFSRoot);
            Assert.Equal("16.VaultIconRegular", vault.GetImage().Key);

            // Restores the original root for the other tests.
            SiteService.EnableVault(m_store.VaultGuid, m_store.NTFSRoot, SiteValidation.ValidatePath, null);
        }

        [Fact]
        public void MovingAStoreMovesEveryFileThereAndTheFilesStillDownload()
        {
            var credentials = new UserPasswordCredentials(WebServiceManager.GetServerIdentities("localhost"), "Vault", "Administrator", "", LicensingAgent.Client);
            using (var manager = new WebServiceManager(credentials))
            {
                // The fixed seed gives the same 70000 bytes on every run. The 100000-byte read
                // below covers the whole file in one part.
                var contents = new Dictionary<string, byte[]> { { "big.bin", new byte[70000] }, { "small.txt", new byte[] { 1, 2, 3 } } };
                new Random(7).NextBytes(contents["big.bin"]);
                foreach (var file in contents)
                    UploadFile(manager, file.Key, file.Value);
                // Paths relative to the root, so the same names can be looked for under the new
                // root.
                string[] files = Directory.GetFiles(m_store.NTFSRoot, "*", SearchOption.AllDirectories).Select(f => f.Substring(m_store.NTFSRoot.Length)).ToArray();

                // a folder in the vault's own store is refused, and nothing moves
                var command = new MoveFilestoreCommand();
                var refused = new DialogScript(DialogScript.Enter("m_newFilestoreTextBox", m_store.NTFSRoot, "m_okButton"),
                    DialogScript.Answer(DialogResult.Yes), DialogScript.Answer(DialogResult.OK));
                using (refused)
                    command.OnExecute(Selecting(VaultNode()));
                // The third window is the refusal. The store would be placed at the target plus
                // "/Vault", which is inside the current store.
                Assert.Equal(m_store.NTFSRoot + "/Vault is used by the file store of vault Vault.", refused.Seen[2]);
                Assert.All(files, f => Assert.True(System.IO.File.Exists(m_store.NTFSRoot + f)));

                string target = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VaultServer", "Moved");
                var moved = new DialogScript(DialogScript.Enter("m_newFilestoreTextBox", target, "m_okButton"),
                    DialogScript.Answer(DialogResult.Yes), DialogScript.Answer(DialogResult.OK));
                using (moved)
                    command.OnExecute(Selecting(VaultNode()));
                Assert.Equal(new[] { "MoveFilestoreForm", "Users must not work in the vault while its file store is moved. Continue?", "The file store was moved." }, moved.Seen);

                string newStore = Path.Combine(target, "Vault");
                // The old store folder is removed once its files have moved.
                Assert.False(Directory.Exists(m_store.NTFSRoot));
                Assert.All(files, f => Assert.True(System.IO.File.Exists(newStore + f)));
                Assert.Equal(newStore, VaultNode().NTFSRoot);
                foreach (var file in manager.DocumentService.GetLatestFilesByFolderId(manager.DocumentService.GetFolderRoot().Id, true).Where(f => contents.ContainsKey(f.Name)))
                {
                    ByteArray ticket = manager.DocumentService.GetDownloadTicketsByFileIds(new[] { file.Id })[0];
                    Assert.Equal(contents[file.Name], manager.FilestoreService.DownloadFilePart(ticket.Bytes, 0, 100000, true));
                }

                // back where the other tests expect it
                using (new DialogScript(DialogScript.Enter("m_newFilestoreTextBox", Path.GetDirectoryName(m_store.NTFSRoot), "m_okButton"),
                    DialogScript.Answer(DialogResult.Yes), DialogScript.Answer(DialogResult.OK)))
                    command.OnExecute(Selecting(VaultNode()));
                Assert.Equal(m_store.NTFSRoot, VaultNode().NTFSRoot);
                // Removes the uploaded files so that other tests see an empty store.
                VaultServerFixture.RemoveFiles();
            }
        }
    }
}
