using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Document.Dialogs;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Item;
using Connectivity.Services.Item;
using ItemExplorerHost;
using VaultServer;
using Xunit;

using File = Connectivity.Services.Document.File;
using Shortcut = Connectivity.Explorer.Framework.ShortcutMgr.Shortcut;

namespace Connectivity.Tests
{
    /// <summary>Part 001: the item commands, chosen in the explorer host on the server stand-in.</summary>
    [Collection("VaultServer")]
    public class ItemCommandsTests
    {
        /// <summary>
        /// Lifecycle id that ChangeItem writes to put a revision in the released state; StoreItem
        /// and the restore test both pass it.
        /// </summary>
        private const long Released = 2;

        /// <summary>
        /// Read on every use, so it follows whatever connection the host has signed in with at call
        /// time.
        /// </summary>
        private static WebServiceManager Manager
        {
            get { return ConnectionManager.Instance.Connection.WebServiceManager; }
        }

        /// <summary>A file in the vault's root folder, as the host's file list shows it.</summary>
        internal static FileExplorerObject AddFile(string name, string contents)
        {
            // The contents go up as UTF-8, and the bytes returned are the ticket that
            // AddUploadedFile takes to place the file in the root folder.
            byte[] ticket = Manager.FilestoreService.UploadFilePart(null, System.Text.Encoding.UTF8.GetBytes(contents));
            Autodesk.Connectivity.WebServices.File file = Manager.DocumentService.AddUploadedFile(Manager.DocumentService.GetFolderRoot().Id, name, "", new ByteArray { Bytes = ticket });
            // Wrapped so that Link and the view command can read the file's name and its version
            // id.
            return new FileExplorerObject(File.FromWebService(ConnectionManager.Instance.Connection, file));
        }

        /// <summary>Stores an item with the values given, the links given and, when released is set, in the released state.</summary>
        internal static ItemRevision StoreItem(string title, bool released, params FileAssociation[] links)
        {
            // Links and title are set on the new revision before the single UpdateItems call
            // stores it.
            ItemRevision revision = ItemDataMgr.Instance.CreateItemRevision(-1);
            // SetFileAssociations returns the revision to keep using, so it replaces the local
            // one.
            if (links.Length > 0)
                revision = ItemServices.Instance.SetFileAssociations(revision, links.ToList());
            revision.Title = title;
            ItemDataMgr.Instance.UpdateItems(new List<ItemRevision> { revision });
            // The tip is read back so the caller gets the stored ids and item number; a released
            // item takes one more edit through ChangeItem.
            return released ? ChangeItem(ItemServices.Instance.GetTipItemRevision(revision.MasterID), title, Released) : ItemServices.Instance.GetTipItemRevision(revision.MasterID);
        }

        /// <summary>
        /// Edits, stores and reads back the tip by master id, so the caller gets the stored title
        /// and state rather than the editing copy.
        /// </summary>
        private static ItemRevision ChangeItem(ItemRevision revision, string title, long state)
        {
            ItemRevision editing = ItemDataMgr.Instance.EditItemRevision(revision);
            editing.Title = title;
            editing.LifecycleID = state;
            ItemDataMgr.Instance.UpdateItems(new List<ItemRevision> { editing });
            return ItemServices.Instance.GetTipItemRevision(revision.MasterID);
        }

        internal static FileAssociation Link(FileExplorerObject file, ItemFileLinkType type)
        {
            // The link points at the file's current version id; only the link type varies between
            // the tests.
            return new FileAssociation(file.File.FileVersion.VersionId, file.Name, string.Empty, FileAssociation.AssociationType.Primary, false, type, false);
        }

        internal static ExplorerCommandContext Selecting(IExplorerObject obj)
        {
            // The first set holds a fresh item master, the second the object the command acts on.
            return new ExplorerCommandContext(new ExplorerSelectionSet(new ItemMaster()), new ExplorerSelectionSet(obj));
        }

        /// <summary>Runs the host with the test's steps once its window shows; the steps get the item master's view.</summary>
        internal static void InHost(Action<ItemExplorerApplication, ItemMasterControl> steps)
        {
            // If the view is not an item master control, the cast throws inside the steps, and
            // Host.Run reports it after the host closes.
            Host.Run(app => steps(app, (ItemMasterControl)app.ExplorerForm.ViewControl));
        }

        private static ItemRecord Tip(long masterId)
        {
            // Only committed records count, and the highest Id wins; First throws when the master
            // has no committed record.
            return VaultServerFixture.Read().Items.Where(i => i.MasterId == masterId && i.Committed).OrderByDescending(i => i.Id).First();
        }

        [Fact]
        public void GoToItemFromAFileSelectsTheLinkedItemOrSaysThereIsNone()
        {
            var seen = new List<string>();
            InHost((app, view) =>
            {
                FileExplorerObject unlinked = AddFile("unlinked.txt", "u");
                FileExplorerObject shared = AddFile("shared.txt", "s");
                // Both items link the shared file, so the command has to offer a choice instead of
                // jumping to one item.
                StoreItem("First user", false, Link(shared, ItemFileLinkType.Primary));
                ItemRevision second = StoreItem("Second user", false, Link(shared, ItemFileLinkType.SECONDARY));
                // Refreshed so the list holds both new items before the command selects one.
                view.Refresh();

                // none linked: an error box; several: the user picks the second one
                using (var script = new DialogScript(DialogScript.Answer(DialogResult.OK), form =>
                {
                    ListView items = DialogScript.Field<ListView>(form, "m_items");
                    // Picks by the master id in the row's Tag; Single fails if the second item is
                    // missing or listed twice.
                    items.Items.Cast<ListViewItem>().Single(i => ((ItemRevision)i.Tag).MasterID == second.MasterID).Selected = true;
                    form.DialogResult = DialogResult.OK;
                }))
                {
                    // The unlinked file goes first, because the script's answers are used in the
                    // order the dialogs appear.
                    new GoToAssociatedItemCommand().OnExecute(Selecting(unlinked));
                    new GoToAssociatedItemCommand().OnExecute(Selecting(shared));
                    seen.AddRange(script.Seen);
                }
                Assert.Equal(second.MasterID, ((ItemRevisionExplorerObject)view.SelectionSet.GetSingleSelection()).ItemRevision.MasterID);
            });
            // Message boxes are recorded by their text and forms by their type name.
            Assert.Equal(new[] { "No items are linked to this file.", "ItemFileLinksForm" }, seen);
        }

        [Fact]
        public void AttachmentsAreStoredWithANewIterationAndCancelLeavesTheItem()
        {
            ItemRevision item = null;
            InHost((app, view) =>
            {
                FileExplorerObject sheet = AddFile("sheet.pdf", "pdf");
                item = StoreItem("Attached", false);
                // The cancelled run must add no iteration; the count of 2 below is the creation
                // plus the run confirmed with OK.
                using (new DialogScript(DialogScript.Answer(DialogResult.Cancel)))
                    new AttachmentsCommand().OnExecute(Selecting(new ItemRevisionExplorerObject(item)));
                using (new DialogScript(form =>
                {
                    // The row's Tag carries the file version id of the attachment.
                    DialogScript.Field<ListView>(form, "m_attachments").Items.Add(new ListViewItem(sheet.Name) { Tag = sheet.File.FileVersion.VersionId });
                    // OK is found by its text among the buttons in a FlowLayoutPanel, so a second
                    // OK button there makes Single fail.
                    form.Controls.OfType<FlowLayoutPanel>().SelectMany(p => p.Controls.OfType<Button>()).Single(b => b.Text == "OK").PerformClick();
                }))
                    new AttachmentsCommand().OnExecute(Selecting(new ItemRevisionExplorerObject(item)));
            });
            List<ItemRecord> iterations = VaultServerFixture.Read().Items.Where(i => i.MasterId == item.MasterID).ToList();
            Assert.All(iterations, i => Assert.True(i.Committed));
            Assert.Equal(2, iterations.Count);
            Assert.Equal("Attachment", Tip(item.MasterID).FileLinks.Single().Type);
        }

        [Fact]
        public void EffectivityIsSetOnReleasedRevisionsOnlyAndNotInThePast()
        {
            var seen = new List<string>();
            ItemRevision released = null;
            InHost((app, view) =>
            {
                ItemRevision wip = StoreItem("Draft", false);
                released = StoreItem("Final", true);
                var state = new ExplorerCommand.CommandState();
                // The same state is reused, so OnUpdate has to set Enabled on each call.
                new EditEffectivityCommand().OnUpdate(Selecting(new ItemRevisionExplorerObject(wip)), ref state);
                Assert.False(state.Enabled);
                new EditEffectivityCommand().OnUpdate(Selecting(new ItemRevisionExplorerObject(released)), ref state);
                Assert.True(state.Enabled);

                // A start in the past comes first: its OK brings a restrictions box, which is
                // cancelled; the future start is then accepted.
                foreach (DateTime start in new[] { DateTime.Today.AddDays(-3), DateTime.Today.AddDays(5) })
                {
                    using (var script = new DialogScript(form =>
                    {
                        ((SetEffectivityController)typeof(SetEffectivityDialog).GetField("m_controller", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(form)).ItemRevisions[0].EffectStartDate = start;
                        form.DialogResult = DialogResult.OK;
                    }, DialogScript.Answer(DialogResult.Cancel)))
                    {
                        // The tip is read again on each pass so the second attempt acts on the
                        // current revision.
                        new EditEffectivityCommand().OnExecute(Selecting(new ItemRevisionExplorerObject(ItemServices.Instance.GetTipItemRevision(released.MasterID))));
                        seen.AddRange(script.Seen);
                    }
                }
            });
            Assert.Equal(new[] { "SetEffectivityDialog", "RestrictionsDialog", "SetEffectivityDialog" }, seen);
            Assert.Equal(DateTime.Today.AddDays(5), Tip(released.MasterID).EffectiveStart);
            // The refused date must leave no uncommitted iteration behind.
            Assert.All(VaultServerFixture.Read().Items.Where(i => i.MasterId == released.MasterID), i => Assert.True(i.Committed));
        }

        [Fact]
        public void RestoreTakesTheItemBackToAnEarlierReleasedRevisionButNotWithACloakedFile()
        {
            var seen = new List<string>();
            ItemRevision item = null;
            InHost((app, view) =>
            {
                FileExplorerObject drawing = AddFile("restore.txt", "revision A");
                item = StoreItem("Revision A", true, Link(drawing, ItemFileLinkType.Primary));
                // Leaving the released state and releasing again gives revision B, as the assert
                // below checks.
                item = ChangeItem(ChangeItem(item, "Revision B", 0), "Revision B", Released);
                Assert.Equal("B", item.Revision);
                // A is the only earlier released revision that can be restored.
                Assert.Equal(new[] { "A" }, ItemServices.Instance.GetRestorableItemRevisions(item.MasterID).Select(r => r.Revision));

                using (var script = new DialogScript(DialogScript.Answer(DialogResult.OK)))
                    new RestoreItemCommand().OnExecute(Selecting(new ItemRevisionExplorerObject(item)));
                Assert.Equal("Revision A", ItemServices.Instance.GetTipItemRevision(item.MasterID).Title);

                long user = ConnectionManager.Instance.Connection.UserID;
                // Cloaks the linked file for this user directly in the server's data, so the
                // restore that follows has to refuse.
                VaultServerFixture.Edit(data => data.FileMasters.Single(m => m.Id == drawing.File.MasterId).CloakedFor.Add(user));
                using (var script = new DialogScript(DialogScript.Answer(DialogResult.Abort)))
                {
                    new RestoreItemCommand().OnExecute(Selecting(new ItemRevisionExplorerObject(ItemServices.Instance.GetTipItemRevision(item.MasterID))));
                    seen.AddRange(script.Seen);
                }
            });
            Assert.Equal(new[] { "CommonErrorForm" }, seen);
            Assert.All(VaultServerFixture.Read().Items.Where(i => i.MasterId == item.MasterID), i => Assert.True(i.Committed));
            // After the refused restore the tip is still revision B, and no iteration is left
            // open.
            Assert.Equal("B", Tip(item.MasterID).Revision);
        }

        [Fact]
        public void ShortcutGoesBackToTheItemAndViewInWindowCopiesTheFile()
        {
            InHost((app, view) =>
            {
                FileExplorerObject drawing = AddFile("view.txt", "to be viewed");
                ItemRevision item = StoreItem("Shortcut", false, Link(drawing, ItemFileLinkType.Primary));
                var itemObject = new ItemRevisionExplorerObject(item);
                new CreateItemShortcutCommand().OnExecute(Selecting(itemObject));
                // Takes the last shortcut, so the command must append rather than insert.
                Shortcut shortcut = ExplorerApp.ShortcutMgr.Shortcuts.Last();
                Assert.Equal(item.ItemNumber, shortcut.Name);

                ItemRevision elsewhere = StoreItem("Elsewhere", false);
                view.Refresh();
                // Another item is selected first, so the shortcut has to move the selection back.
                view.SetSelection(new ItemRevisionExplorerObject(elsewhere), null);
                shortcut.Select(null);
                Assert.Equal(item.MasterID, ((ItemRevisionExplorerObject)view.SelectionSet.GetSingleSelection()).ItemRevision.MasterID);

                var state = new ExplorerCommand.CommandState();
                new DeleteItemMasterCommand().OnUpdate(Selecting(new ItemMaster()), ref state);
                Assert.False(state.Enabled);

                new ItemViewFileInWindowCommand().OnExecute(Selecting(itemObject));
                string copy = Path.Combine(Path.GetTempPath(), "VaultView", drawing.File.FileVersion.VersionId.ToString(), "view.txt");
                Assert.Equal("to be viewed", System.IO.File.ReadAllText(copy));
            });
        }

        private static Button ButtonOf(Control owner, string text)
        {
            // Looks at direct children and one level below them only; deeper buttons are not
            // found, and duplicate texts make Single fail.
            return owner.Controls.Cast<Control>().SelectMany(c => c is Button ? new[] { (Button)c } : c.Controls.OfType<Button>()).Single(b => b.Text == text);
        }

        [Fact]
        public void BulkEditWritesWorkInProgressItemsAddedBySearchAndRefusesReleasedOnes()
        {
            ItemRevision shaft = null, washer = null, plate = null;
            var seen = new List<string>();
            InHost((app, view) =>
            {
                shaft = StoreItem("Shaft", false);
                washer = StoreItem("Washer", false);
                plate = StoreItem("Plate", true);
                // Posted so the dialog's loop is running; Add Items opens the search form, which
                // the next handler answers before the grid is filled.
                Action<Form> edit = form => form.BeginInvoke((Action)(() =>
                {
                    ButtonOf(form, "Add Items...").PerformClick();
                    DataGridView grid = DialogScript.Field<DataGridView>(form, "m_grid");
                    foreach (DataGridViewRow row in grid.Rows)
                        row.Cells[1].Value = "Steel " + row.Cells[0].Value;
                    // Posted again, so OK is clicked only after the grid edits have been made.
                    form.BeginInvoke((Action)(() => ButtonOf(form, "OK").PerformClick()));
                }));
                Action<Form> search = form =>
                {
                    DialogScript.Field<TextBox>(form, "m_value").Text = washer.ItemNumber;
                    ButtonOf(form, "Find Now").PerformClick();
                    DialogScript.Field<ListView>(form, "m_results").Items.Cast<ListViewItem>().Single(i => i.Text == washer.ItemNumber).Selected = true;
                    form.DialogResult = DialogResult.OK;
                };
                // The washer is not selected; it reaches the dialog only through the search.
                var objects = new List<IExplorerObject> { new ItemRevisionExplorerObject(shaft), new ItemRevisionExplorerObject(plate) };
                using (var script = new DialogScript(edit, search, DialogScript.Answer(DialogResult.OK)))
                {
                    new EditPropertiesCommand(objects, null).Execute();
                    seen.AddRange(script.Seen);
                }
            });

            Assert.Equal(new[] { "EditPropertiesDialog", "AdvancedSearchForm" }, seen.Take(2));
            // The released plate is refused; shaft and washer each get one line for the changed
            // property.
            Assert.Equal(new[] { plate.ItemNumber + ": The item is locked and cannot be edited.", shaft.ItemNumber + " - Material: The property was changed.",
                washer.ItemNumber + " - Material: The property was changed." }, seen[2].Split(new[] { Environment.NewLine }, StringSplitOptions.None));
            VaultData data = VaultServerFixture.Read();
            long material = data.PropertyDefinitions.Single(d => d.SysName == "Material").Id;
            foreach (ItemRevision item in new[] { shaft, washer })
                Assert.Equal("Steel " + item.ItemNumber, Tip(item.MasterID).Properties.Single(p => p.DefId == material).Value);
            // The refused item keeps no properties at all.
            Assert.Empty(Tip(plate.MasterID).Properties);
            Assert.All(data.Items.Where(i => new[] { shaft.MasterID, washer.MasterID, plate.MasterID }.Contains(i.MasterId)), i => Assert.True(i.Committed));
        }
    }
}
