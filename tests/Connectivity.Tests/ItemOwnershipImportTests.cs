using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Connectivity.Application.VaultBase;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Item;
using Connectivity.Services.Item;
using DevExpress.XtraGrid;
using VaultServer;
using Xunit;

using static Connectivity.Tests.ItemCommandsTests;

namespace Connectivity.Tests
{
    /// <summary>Part 001: the item commands that hand items to replication workgroups and import items, in the explorer host.</summary>
    [Collection("VaultServer")]
    public class ItemOwnershipImportTests
    {
        private static WebServiceManager Manager
        {
            get { return ConnectionManager.Instance.Connection.WebServiceManager; }
        }

        /// <summary>An item whose primary file has a DWF attached: the item, the file and the DWF.</summary>
        private static Tuple<ItemRevision, FileExplorerObject, FileExplorerObject> ItemWithFiles(string name)
        {
            FileExplorerObject part = AddFile(name + ".ipt", name);
            FileExplorerObject dwf = AddFile(name + ".dwf", name + " visualization");
            // Attaches the DWF to the part's version, so the DWF travels in the part's group and
            // shows as the third result row in the ownership tests.
            Manager.DocumentService.SetFileAssociations(part.File.FileVersion.VersionId, new long[0], new[] { dwf.File.FileVersion.VersionId });
            // Tuple order is item, part file, DWF; the tests read them as Item1, Item2 and Item3.
            return Tuple.Create(StoreItem(name, false, Link(part, ItemFileLinkType.Primary)), part, dwf);
        }

        private static void AddWorkgroup(string name)
        {
            VaultServerFixture.Edit(data =>
            {
                // The tests share one server, so a workgroup already added stays; without this
                // check a second add would make WorkgroupId's Single throw.
                if (!data.Workgroups.Any(w => w.Name == name))
                    data.Workgroups.Add(new WorkgroupRecord { Id = data.NewId(), Name = name });
            });
        }

        private static long WorkgroupId(string name)
        {
            // Throws when the name is absent or duplicated.
            return VaultServerFixture.Read().Workgroups.Single(w => w.Name == name).Id;
        }

        private static OwnershipRecord Owner(long entityId)
        {
            // Null when the entity has no ownership record; callers dereference it directly, so a
            // missing record fails as a NullReferenceException.
            return VaultServerFixture.Read().Ownerships.SingleOrDefault(o => o.EntityId == entityId);
        }

        /// <summary>Picks the workgroup in the ownership dialog, pairs the item with its files and clicks OK.</summary>
        private static Action<Form> Assign(string workgroup)
        {
            return form =>
            {
                ComboBox workgroups = DialogScript.Field<ComboBox>(form, "m_workgroups");
                // Throws unless exactly one listed workgroup has this display text.
                workgroups.SelectedItem = workgroups.Items.Cast<object>().Single(w => w.ToString() == workgroup);
                // Pairing moves the item's files along with it; without it, the file rows the
                // tests expect would not be transferred.
                DialogScript.Field<CheckBox>(form, "m_pairItemsAndFiles").Checked = true;
                DialogScript.Field<Button>(form, "m_okButton").PerformClick();
            };
        }

        /// <summary>The rows of a dialog's list, each as its cells' texts joined by " | ".</summary>
        private static Action<Form> ReadRows(string list, List<string> rows)
        {
            return form =>
            {
                // One row per list item, e.g. "leased.ipt | leased.ipt | Succeeded"; an empty
                // first cell gives " | leased.dwf | Succeeded".
                rows.AddRange(DialogScript.Field<ListView>(form, list).Items.Cast<ListViewItem>().Select(i => string.Join(" | ", i.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))));
                // Setting DialogResult closes the modal dialog so the command can return.
                form.DialogResult = DialogResult.OK;
            };
        }

        [Fact]
        public void ManageOwnershipHandsAnItemWithItsFilesToAWorkgroupAndReadsTheLeaseBack()
        {
            var status = new List<string>();
            var again = new List<string>();
            Tuple<ItemRevision, FileExplorerObject, FileExplorerObject> owned = null;
            InHost((app, view) =>
            {
                owned = ItemWithFiles("leased");
                AddWorkgroup("Site B");
                var item = new ItemRevisionExplorerObject(owned.Item1);
                // The first action drives the ownership dialog and the second reads the results
                // dialog that follows it.
                using (new DialogScript(Assign("Site B"), ReadRows("m_results", status)))
                    new ManageOwnershipCommand().OnExecute(Selecting(item));
                using (new DialogScript(form =>
                {
                    // On the second run the item's row is unticked and shows the workgroup that
                    // now owns it.
                    ListViewItem row = DialogScript.Field<ListView>(form, "m_entities").Items[0];
                    again.Add(row.Checked + " | " + row.SubItems[1].Text);
                    // Cancel leaves the ownership unchanged.
                    form.DialogResult = DialogResult.Cancel;
                }))
                    new ManageOwnershipCommand().OnExecute(Selecting(item));
            });
            Assert.Equal(new[] { owned.Item1.ItemNumber + " | " + owned.Item1.ItemNumber + " | Succeeded", "leased.ipt | leased.ipt | Succeeded", " | leased.dwf | Succeeded" }, status);
            Assert.Equal(new[] { "False | Site B" }, again);
            foreach (long entity in new[] { owned.Item1.MasterID, owned.Item2.File.MasterId, owned.Item3.File.MasterId })
            {
                Assert.Equal(WorkgroupId("Site B"), Owner(entity).WorkgroupId);
                // The lease is about an hour; the range allows for the test's run time and clock
                // skew.
                Assert.InRange(Owner(entity).Expires, DateTime.Now.AddMinutes(55), DateTime.Now.AddMinutes(61));
            }
        }

        [Fact]
        public void AFileLeasedToAnotherWorkgroupHoldsBackItsGroupUntilTheLeaseExpires()
        {
            var first = new List<string>();
            var second = new List<string>();
            Tuple<ItemRevision, FileExplorerObject, FileExplorerObject> owned = null;
            InHost((app, view) =>
            {
                owned = ItemWithFiles("held");
                AddWorkgroup("Site B");
                AddWorkgroup("Site C");
                long dwf = owned.Item3.File.MasterId;
                // Site C holds the DWF for a day, so its lease is still running during the first
                // transfer.
                VaultServerFixture.Edit(data => data.Ownerships.Add(new OwnershipRecord { EntityId = dwf, WorkgroupId = data.Workgroups.Single(w => w.Name == "Site C").Id, Expires = DateTime.Now.AddDays(1) }));
                var item = new ItemRevisionExplorerObject(owned.Item1);
                // the local workgroup keeps the item, as it may take it back at any time
                using (new DialogScript(Assign("Default"), ReadRows("m_results", first)))
                    new ManageOwnershipCommand().OnExecute(Selecting(item));

                // Expiring the lease a minute ago frees the DWF, and with it the part's group, for
                // the second transfer.
                VaultServerFixture.Edit(data => data.Ownerships.Single(o => o.EntityId == dwf).Expires = DateTime.Now.AddMinutes(-1));
                using (new DialogScript(Assign("Site B"), ReadRows("m_results", second)))
                    new ManageOwnershipCommand().OnExecute(Selecting(item));
            });
            Assert.Equal(new[]
            {
                owned.Item1.ItemNumber + " | " + owned.Item1.ItemNumber + " | Succeeded",
                "held.ipt | held.ipt | It is transferred with its group, and held.dwf of the group cannot be.",
                " | held.dwf | It is leased to workgroup Site C, whose lease has not expired."
            }, first);
            Assert.Equal(3, second.Count(row => row.EndsWith("Succeeded")));
            Assert.Equal(WorkgroupId("Site B"), Owner(owned.Item3.File.MasterId).WorkgroupId);
        }

        [Fact]
        public void ManageOwnershipIsHiddenWhileTheLocalWorkgroupIsASeed()
        {
            var visible = new List<bool>();
            Action<ItemExplorerHost.ItemExplorerApplication, ItemMasterControl> update = (app, view) =>
            {
                var state = new ExplorerCommand.CommandState();
                new ManageOwnershipCommand().OnUpdate(Selecting(new ItemRevisionExplorerObject(StoreItem("seed", false))), ref state);
                visible.Add(state.Visible);
            };
            InHost(update);
            // From here on the local workgroup is a seed; the finally block restores ACTIVE
            // because the collection shares one server.
            VaultServerFixture.Edit(data => data.Workgroups.Single(w => w.IsLocal).State = ReplicationState.SEED);
            try
            {
                InHost(update);
            }
            finally
            {
                VaultServerFixture.Edit(data => data.Workgroups.Single(w => w.IsLocal).State = ReplicationState.ACTIVE);
            }
            Assert.Equal(new[] { true, false }, visible);
        }

        /// <summary>Whether the import command shows on the item master in a process whose configuration has the enableERP setting given (null: none).</summary>
        private static bool ImportShownWith(string enableERP)
        {
            string config = Path.GetTempFileName();
            // Writes the setting only when enableERP is non-null, so null tests a configuration
            // with no key at all.
            System.IO.File.WriteAllText(config, "<configuration><appSettings>" + (enableERP == null ? "" : "<add key=\"enableERP\" value=\"" + enableERP + "\" />") + "</appSettings></configuration>");
            // appSettings belong to an AppDomain's configuration file, so each value needs a fresh
            // domain to be read.
            AppDomain domain = AppDomain.CreateDomain("enableERP", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
            try
            {
                // The probe is MarshalByRefObject, so this returns a proxy and Shown runs inside
                // the new domain under its configuration.
                return ((ImportCommandProbe)domain.CreateInstanceAndUnwrap(typeof(ImportCommandProbe).Assembly.FullName, typeof(ImportCommandProbe).FullName)).Shown();
            }
            finally
            {
                // Runs even when the probe throws, so no domain or temporary file is left behind.
                AppDomain.Unload(domain);
                System.IO.File.Delete(config);
            }
        }

        public class ImportCommandProbe : MarshalByRefObject
        {
            public bool Shown()
            {
                var state = new ExplorerCommand.CommandState();
                new ImportFromERPCommand().OnUpdate(Selecting(new ItemMaster()), ref state);
                // Offered means both visible and enabled.
                return state.Visible && state.Enabled;
            }
        }

        [Fact]
        public void ImportIsOfferedOnTheItemMasterOnlyWhenEnableERPIsMSMQDWF()
        {
            // The comparison is case-sensitive: the lower-case value is refused, as is a missing
            // key.
            Assert.Equal(new[] { true, false, false }, new[] { "MSMQ DWF", "msmq dwf", null }.Select(ImportShownWith));
            var elsewhere = new ExplorerCommand.CommandState();
            // Empty selection sets stand for a context other than the item master.
            new ImportFromERPCommand().OnUpdate(new ExplorerCommandContext(new ExplorerSelectionSet(), new ExplorerSelectionSet()), ref elsewhere);
            Assert.False(elsewhere.Visible);
        }

        /// <summary>Clicks the wizard's Next (or Finish) button.</summary>
        private static void Next(Form wizard)
        {
            DialogScript.Field<Button>(wizard, "m_nextButton").PerformClick();
        }

        private static WizardStep Step(Form wizard)
        {
            return ((WizardDialog)wizard).CurrentStep;
        }

        [Fact]
        public void ImportStoresTheGoodRowsOfAFileAndTellsWhyTheOthersAreLeftOut()
        {
            // A fresh name per run keeps concurrent runs from sharing the file.
            string file = Path.Combine(Path.GetTempPath(), "import-" + Guid.NewGuid().ToString("N") + ".csv");
            var preview = new List<string>();
            var results = new List<string>();
            int listed = 0;
            string existing = null;
            InHost((app, view) =>
            {
                existing = StoreItem("existing", false).ItemNumber;
                // One row per outcome: a quoted field holding a comma, a row with no number, an
                // unknown category, a short row, and a number already in the vault.
                System.IO.File.WriteAllText(file, "Number,Title,Units,Category,Supplier\n"
                    + "IMP-1,\"Bracket, steel\",Each,Part,Acme\n"
                    + ",Unnumbered,,,Acme\n"
                    + "IMP-2,Seal,Each,Seals,Acme\n"
                    + "IMP-3,Short row\n"
                    + existing + ",Again,Each,Part,Acme\n");
                using (new DialogScript(form =>
                {
                    // Leaves the opening step; the next steps are the file name, an intermediate
                    // step, the preview and the results.
                    Next(form);
                    DialogScript.Field<TextBox>(Step(form), "m_fileName").Text = file;
                    Next(form);
                    Next(form);
                    // Column 6 of the preview holds each row's status or the reason it is left
                    // out.
                    preview.AddRange(DialogScript.Field<ListView>(Step(form), "m_rows").Items.Cast<ListViewItem>().Select(i => i.SubItems[6].Text));
                    Next(form);
                    // Column 3 of the results holds the outcome; refused rows keep their preview
                    // reason.
                    results.AddRange(DialogScript.Field<ListView>(Step(form), "m_results").Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text));
                    Next(form);
                }))
                    new ImportFromERPCommand().OnExecute(Selecting(new ItemMaster()));
                // The item master grid is re-read after the import, so its count reflects
                // committed items.
                listed = ((DataTable)DialogScript.Field<GridControl>(view, "m_grid").DataSource).Rows.Count;
            });
            System.IO.File.Delete(file);
            Assert.Equal(new[] { "Ready", "Ready", "There is no item category Seals.", "The row has 2 values; the header has 5.", "An item numbered " + existing + " is in the vault already." }, preview);
            Assert.Equal(new[] { "Imported", "Imported" }.Concat(preview.Skip(2)), results);
            ItemRecord bracket = VaultServerFixture.Read().Items.Single(i => i.ItemNumber == "IMP-1");
            Assert.Equal(new[] { "Bracket, steel", "Each", "Part" }, new[] { bracket.Title, bracket.Units, VaultServerFixture.Read().Categories.Single(c => c.Id == bracket.CategoryId).Name });
            Assert.True(bracket.Committed);
            Assert.Single(VaultServerFixture.Read().Items, i => i.Title == "Unnumbered" && i.Committed);
            Assert.DoesNotContain(VaultServerFixture.Read().Items, i => i.ItemNumber == "IMP-2" || i.ItemNumber == "IMP-3" || i.Title == "Again");
            // The grid lists one row per committed item master, not per revision.
            Assert.Equal(VaultServerFixture.Read().Items.Where(i => i.Committed).Select(i => i.MasterId).Distinct().Count(), listed);
        }

        [Fact]
        public void ImportIsRefusedToAUserWhoIsNotAnAdministratorAndAnERPJobNeedsMessageQueuing()
        {
            // The third argument creates the user without administrator rights.
            VaultServerFixture.AddUser("clerk", "clerk", false);
            var seen = new List<string>();
            string jobsError = null;
            bool canGoOn = true;
            InHost((app, view) =>
            {
                // One script serves both runs; Seen records each dialog shown, so the clerk's run
                // adds only the refusal message.
                using (var script = new DialogScript(form =>
                {
                    // Choosing the job source leads to a step that lists the ERP system's jobs,
                    // which needs Message Queuing on the server.
                    DialogScript.Field<RadioButton>(Step(form), "m_jobSource").Checked = true;
                    Next(form);
                    jobsError = DialogScript.Field<Label>(Step(form), "m_error").Text;
                    // With the jobs unreadable, the wizard cannot advance.
                    canGoOn = DialogScript.Field<Button>(form, "m_nextButton").Enabled;
                    form.DialogResult = DialogResult.Cancel;
                }))
                {
                    new ImportFromERPCommand().OnExecute(Selecting(new ItemMaster()));
                    app.SignOut();
                    app.SignIn("localhost", "Vault", "clerk", "clerk");
                    new ImportFromERPCommand().OnExecute(Selecting(new ItemMaster()));
                    seen.AddRange(script.Seen);
                }
            });
            Assert.Equal(new[] { "WizardDialog", "Only an administrator can import items." }, seen);
            Assert.False(canGoOn);
            Assert.Equal("The server cannot list the jobs: Message Queuing (MSMQ) is not installed on the server, so it cannot read the ERP system's import jobs.", jobsError);
        }
    }
}
