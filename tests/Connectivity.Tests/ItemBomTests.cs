using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Connectivity.Application.VaultBase;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Item;
using Connectivity.Services.Item;
using ItemExplorerHost;
using VaultServer;
using Xunit;

using static Connectivity.Tests.ItemModuleTests;
using File = System.IO.File;

namespace Connectivity.Tests
{
    /// <summary>Part 001: the item form's BOM, where-used, file-link and add-in tabs, and changing item numbers, in the explorer host.</summary>
    [Collection("VaultServer")]
    public class ItemBomTests
    {
        /// <summary>A file of the vault's root folder; its version's id.</summary>
        private static long AddFile(string name)
        {
            // The file's content is its own name in UTF-8. The upload ticket is what turns it into
            // a file of the root folder.
            var manager = ConnectionManager.Instance.Connection.WebServiceManager;
            byte[] ticket = manager.FilestoreService.UploadFilePart(null, System.Text.Encoding.UTF8.GetBytes(name));
            return manager.DocumentService.AddUploadedFile(manager.DocumentService.GetFolderRoot().Id, name, "", new ByteArray { Bytes = ticket }).Id;
        }

        private static FileAssociation Link(long fileVersionId, ItemFileLinkType type)
        {
            // A design association of the given link type, with empty strings in both text
            // arguments.
            return new FileAssociation(fileVersionId, string.Empty, string.Empty, FileAssociation.AssociationType.DESIGN, false, type, false);
        }

        /// <summary>Stores an item with the file links and the children (with their quantities) given.</summary>
        private static ItemRevision StoreItem(string title, List<FileAssociation> links, params KeyValuePair<ItemRevision, double>[] children)
        {
            // BOM positions are numbered from 1 in the order the children are given, all in units
            // "Each".
            ItemRevision revision = ItemDataMgr.Instance.CreateItemRevision(-1);
            if (links != null)
                ItemServices.Instance.SetFileAssociations(revision, links);
            ItemServices.Instance.SetItemBOMAssociations(revision, children.Select((c, n) => new ItemIterationDependency(revision.IterationID, c.Key.IterationID, c.Value, n + 1, false, "Each")).ToList());
            revision.Title = title;
            ItemDataMgr.Instance.UpdateItems(new List<ItemRevision> { revision });
            // Read back, so the caller gets the stored tip rather than the revision that was
            // edited.
            return ItemServices.Instance.GetTipItemRevision(revision.MasterID);
        }

        private static KeyValuePair<ItemRevision, double> Child(ItemRevision item, double quantity)
        {
            return new KeyValuePair<ItemRevision, double>(item, quantity);
        }

        private static ItemRecord Tip(ItemRevision item)
        {
            // The highest id is taken as the newest; an iteration still being edited is not
            // committed and is skipped.
            return VaultServerFixture.Read().Items.Where(i => i.MasterId == item.MasterID && i.Committed).OrderBy(i => i.Id).Last();
        }

        /// <summary>
        /// Opens the item as the item master does on a double click and, with edit, chooses Edit;
        /// runs the steps in the form, then chooses OK (Close, or Cancel with ok false). The
        /// windows the steps open are answered in turn; what they showed is returned.
        /// </summary>
        private static List<string> InForm(ItemExplorerApplication app, ItemRevision item, bool edit, bool ok, Action<EditCreateForm> steps, params Action<Form>[] answers)
        {
            var view = (ItemMasterControl)app.ExplorerForm.ViewControl;
            view.Refresh();
            view.SetSelection(new ItemRevisionExplorerObject(item), null);
            // Holds what the steps threw; it is raised again only after the form has closed.
            Exception failure = null;
            // The first answer is the item form itself. Its steps run through BeginInvoke, once
            // the form's message loop is running.
            var all = new List<Action<Form>>
            {
                form => form.BeginInvoke((Action)(() =>
                {
                    try
                    {
                        if (edit)
                            DialogScript.Field<Button>(form, "m_editButton").PerformClick();
                        steps((EditCreateForm)form);
                    }
                    catch (Exception ex)
                    {
                        // Caught so that a button is still chosen and the form closes.
                        failure = ex;
                    }
                    // A failed step always ends in Cancel, so a half-done edit is never stored.
                    DialogScript.Field<Button>(form, ok && failure == null ? "m_okButton" : "m_cancelButton").PerformClick();
                }))
            };
            all.AddRange(answers);
            using (var script = new DialogScript(all.ToArray()))
            {
                // ShowItem is private. It returns only once the form has closed and the answers
                // have been used.
                typeof(ItemMasterControl).GetMethod("ShowItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, null);
                if (failure != null)
                    throw new Exception("The steps in the item form failed", failure);
                // The first entry is the item form, so whatever the steps opened starts at index
                // 1.
                return script.Seen;
            }
        }

        private static ExplorerCommand.CommandState State(ExplorerCommand command)
        {
            ExplorerCommand.CommandState state = null;
            // The state comes back through the ref argument; null is what goes in.
            command.Update(ref state, true);
            return state;
        }

        /// <summary>Selects the link to the file in the form's file list and focuses the list, as a right click does.</summary>
        private static void SelectLink(EditCreateForm form, long fileVersionId)
        {
            ItemAssocFilesControl files = form.TabControl.GeneralControl.FileLinksControl;
            var list = DialogScript.Field<ListView>(files, "m_list");
            foreach (ListViewItem item in list.Items)
                item.Selected = ((FileAssociation)item.Tag).FileIterationID == fileVersionId;
            list.Focus();
        }

        /// <summary>Types the value into the cell of the column in the BOM tree's row of the item, as a user would.</summary>
        private static void EditCell(EditCreateForm form, string itemNumber, string column, string value)
        {
            var tree = form.TabControl.BomControl.TreeList;
            var grid = (DataGridView)tree.Controls[0];
            // The visible index of a node is used as the grid's row index as well.
            for (int row = 0; tree.GetNodeByVisibleIndex(row) != null; row++)
                if (((ItemUIObject)tree.GetNodeByVisibleIndex(row).Tag).ItemRevision.ItemRevision.ItemNumber == itemNumber)
                {
                    tree.FocusedNode = tree.GetNodeByVisibleIndex(row);
                    grid.Rows[row].Cells[grid.Columns[column].Index].Value = value;
                    return;
                }
            // With no row of that number, the test fails here rather than typing into another row.
            throw new Exception("The BOM has no row of " + itemNumber);
        }

        /// <summary>Focuses the BOM tree's row of the item.</summary>
        private static void FocusRow(EditCreateForm form, string itemNumber, int level)
        {
            var tree = form.TabControl.BomControl.TreeList;
            // The level tells apart rows of the same item at different depths. With several
            // matches at one level the last is focused; with none the focus stays as it was.
            for (int row = 0; tree.GetNodeByVisibleIndex(row) != null; row++)
                if (tree.GetNodeByVisibleIndex(row).Level == level && ((ItemUIObject)tree.GetNodeByVisibleIndex(row).Tag).ItemRevision.ItemRevision.ItemNumber == itemNumber)
                    tree.FocusedNode = tree.GetNodeByVisibleIndex(row);
            tree.Focus();
        }

        [Fact]
        public void FileLinkCommandsFollowTheLinkTypeAndStoreTheirChangesWithTheItem()
        {
            SignedIn();
            // One file for each link the item gets.
            long primary = AddFile("Frame.iam"), drawing = AddFile("Frame.idw"), standard = AddFile("ISO 4017.ipt"), sub = AddFile("Bracket.ipt"), tertiary = AddFile("Notes.txt");
            ItemRevision item = StoreItem("Frame", new List<FileAssociation>
            {
                Link(primary, ItemFileLinkType.Primary), Link(drawing, ItemFileLinkType.SECONDARY), Link(standard, ItemFileLinkType.SECONDARY),
                Link(sub, ItemFileLinkType.SECONDARY_SUBCOMP), Link(tertiary, ItemFileLinkType.TERTIARY)
            });
            var delete = new DeleteFileLinkCommand();
            var makeStandard = new StandardComponentFileCommand();
            var makePrimarySub = new PrimarySubcomponentFileCommand();
            List<string> seen = null;
            // Edit, then OK, with Yes to the question the removal asks.
            InHost(app => seen = InForm(app, item, true, true, form =>
            {
                // the primary link and the tertiary one are neither removed nor retyped; only a sub-component becomes primary sub-component
                foreach (long file in new[] { primary, tertiary })
                {
                    SelectLink(form, file);
                    Assert.False(State(delete).Visible);
                    Assert.False(State(makeStandard).Visible);
                    Assert.False(State(makePrimarySub).Visible);
                }
                SelectLink(form, drawing);
                Assert.True(State(delete).Visible && State(delete).Enabled);
                // A secondary link can be removed but not made primary sub-component.
                Assert.False(State(makePrimarySub).Visible);
                delete.Execute();

                SelectLink(form, standard);
                Assert.True(State(makeStandard).Enabled && !State(makeStandard).Checked);
                makeStandard.Execute();
                SelectLink(form, standard);
                Assert.True(State(makeStandard).Checked);

                SelectLink(form, sub);
                // A sub-component link cannot be deleted; it can only be made primary
                // sub-component.
                Assert.False(State(delete).Visible);
                Assert.True(State(makePrimarySub).Enabled && !State(makePrimarySub).Checked);
                makePrimarySub.Execute();
                SelectLink(form, sub);
                Assert.True(State(makePrimarySub).Checked);
            }, DialogScript.Answer(DialogResult.Yes)));

            // seen[0] is the form, so the removal's question is the first box after it.
            Assert.Equal("Do you want to remove the link between this item and the file Frame.idw? The file itself is not deleted.", seen[1]);
            // The drawing's link is gone, and the other two secondary links keep their places with
            // their new types.
            Assert.Equal(new[] { "Primary", "STANDARD_COMPONENT", "PrimarySub", "TERTIARY" }, Tip(item).FileLinks.Select(l => l.Type));
        }

        [Fact]
        public void AnItemWithALinkOfEachTypeIsRead()
        {
            SignedIn();
            // One link of each of the seven types. Both ways of reading return them in the order
            // given.
            var types = new[] { ItemFileLinkType.Primary, ItemFileLinkType.PrimarySub, ItemFileLinkType.SECONDARY, ItemFileLinkType.SECONDARY_SUBCOMP, ItemFileLinkType.TERTIARY, ItemFileLinkType.STANDARD_COMPONENT, ItemFileLinkType.Attachment };
            ItemRevision item = StoreItem("Linked", types.Select(t => Link(AddFile("Linked " + t + ".ipt"), t)).ToList());
            Assert.Equal(types, item.GetFileAssociations(FileAssociation.AssociationType.UpDown).Select(a => a.FileLinkType).ToArray());
            Assert.Equal(types, ItemServices.Instance.GetItemFileLinks(item).Select(l => l.Type).ToArray());
        }

        [Fact]
        public void BomEditedInTheFormIsStoredWithTheItem()
        {
            SignedIn();
            // The washer is below the bolt, so in the frame's tree it sits at level 2.
            ItemRevision washer = CreateItem("Washer"), bolt = StoreItem("Bolt", null, Child(washer, 1)), nut = CreateItem("Nut");
            ItemRevision frame = StoreItem("Frame", null, Child(bolt, 2));
            var staticQty = new BOMStaticQtyCommand();
            List<string> seen = null;
            InHost(app => seen = InForm(app, frame, true, true, form =>
            {
                form.TabControl.SelectedIndex = 1;
                // Tab 1 is the BOM. The add button opens the item picker, which the second step
                // answers by choosing the nut.
                ItemRevBomControl bom = form.TabControl.BomControl;
                ((Button)typeof(ItemRevBomControl).GetField("m_addButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bom)).PerformClick();
                EditCell(form, bolt.ItemNumber, BomUIMgr.QtyKey, "3");
                // -1 is refused with a box (seen[2]), and the quantity stays 3.
                EditCell(form, bolt.ItemNumber, BomUIMgr.QtyKey, "-1");

                // a row of the frame's own BOM can be made static, once; a row below it cannot
                FocusRow(form, washer.ItemNumber, 2);
                Assert.False(State(staticQty).Enabled);
                FocusRow(form, bolt.ItemNumber, 1);
                Assert.True(State(staticQty).Visible && State(staticQty).Enabled);
                staticQty.Execute();
                // Once a row is static, the command shows checked and cannot be used again.
                Assert.True(State(staticQty).Checked && !State(staticQty).Enabled);
                Assert.True(bom.IsDirty);
            }, form =>
            {
                var list = (ListBox)form.Controls.Find("m_items", true)[0];
                list.SelectedItem = list.Items.Cast<KeyValuePair<ItemRevision, string>>().Single(p => p.Key.MasterID == nut.MasterID);
                ((Button)form.Controls.Find("m_okButton", true)[0]).PerformClick();
            }, DialogScript.Answer(DialogResult.OK)));

            Assert.Equal("The quantity must be a number greater than zero.", seen[2]);
            List<BomLinkRecord> links = Tip(frame).BomLinks;
            // The nut is added after the bolt, with quantity 1 and not static.
            Assert.Equal(new[] { bolt.MasterID, nut.MasterID }, links.Select(l => l.ChildMasterId));
            Assert.Equal(new[] { 3.0, 1.0 }, links.Select(l => l.Quantity));
            Assert.Equal(new[] { true, false }, links.Select(l => l.IsStatic));
        }

        [Fact]
        public void QuantityAndStaticRulesOfTheBomAndTheServersCircularReferenceRefusal()
        {
            SignedIn();
            ItemRevision pin = CreateItem("Pin"), shaft = StoreItem("Shaft", null, Child(pin, 2)), gear = StoreItem("Gear", null, Child(shaft, 1));
            var bom = new BomUIMgr();
            // Loaded on an edit iteration of the gear. That iteration is deleted at the end, along
            // with the pin's.
            bom.Load(new ItemRevisionExplorerObject(ItemDataMgr.Instance.EditItemRevision(gear)), DateTime.Now, ComponentMode.EDIT_MODE, true);
            ItemUIObject shaftRow = bom.GetChildren(bom.Root).Single(), pinRow = bom.GetChildren(shaftRow).Single();
            // One OK for each of the three refusals below.
            using (var script = new DialogScript(DialogScript.Answer(DialogResult.OK), DialogScript.Answer(DialogResult.OK), DialogScript.Answer(DialogResult.OK)))
            {
                bom.SetPropertyForUIObj(BomUIMgr.QtyKey, shaftRow, "0");
                bom.SetPropertyForUIObj(BomUIMgr.QtyKey, shaftRow, "two");
                // only the gear's own BOM is edited here
                bom.SetPropertyForUIObj(BomUIMgr.QtyKey, pinRow, "5");
                Assert.Equal(new[] { "The quantity must be a number greater than zero.", "The quantity must be a number greater than zero.", "The item cannot be edited." }, script.Seen);
            }
            bom.SetPropertyForUIObj(BomUIMgr.QtyKey, shaftRow, "2.5");
            // 2.5 shafts with 2 pins each puts 5 pins in the parts list, while the pin row itself
            // keeps 2.
            Assert.Equal(2.5, shaftRow.BaseQty);
            Assert.Equal(2, pinRow.BaseQty);
            Assert.Equal(5, bom.GetPartsList().Single(r => r.ItemRevision.ItemRevision.MasterID == pin.MasterID).BaseQty);
            Assert.True(bom.IsUpdated(shaftRow) && bom.IsUpdated(pinRow));

            // Only a row of the root's own BOM can be made static.
            Assert.Throws<InvalidOperationException>(() => BOMHelper.BOMSetIsStatic(bom.Root, pinRow, true));
            BOMHelper.BOMSetIsStatic(bom.Root, shaftRow, true);
            Assert.True(shaftRow.IsStatic);

            // a pin that used the gear would go round: the server refuses it and the BOM stays as it was
            ItemRevision pinEdit = ItemDataMgr.Instance.EditItemRevision(pin);
            var pinBom = new BomUIMgr();
            pinBom.Load(new ItemRevisionExplorerObject(pinEdit), DateTime.Now, ComponentMode.EDIT_MODE, true);
            Exception refusal = Assert.ThrowsAny<Exception>(() => pinBom.AddItems(new List<ItemRevision> { gear }));
            Assert.Equal(14, Connectivity.Common.ExceptionParser.Instance.GetRestrictions(refusal).Single().Code);
            Assert.Empty(pinBom.GetChildren(pinBom.Root));
            // Both edit iterations are deleted. ChangeItemNumbersFromTheItemMasterAndTheirRefusals
            // expects no uncommitted item on the shared server.
            ItemDataMgr.Instance.DeleteItemIterations(new List<ItemRevision> { pinEdit, (ItemRevision)bom.Root.ContainedObject });
        }

        [Fact]
        public void BomViewsListNewAndUpdatedItemsTheRootsTitleReachesTheGeneralTabAndTheReportIsCsv()
        {
            SignedIn();
            // The comma in "Ball, steel" makes the CSV quote that title.
            ItemRevision spring = CreateItem("Spring"), ball = CreateItem("Ball, steel"), valve = StoreItem("Valve", null, Child(spring, 1), Child(ball, 1));
            string csv = Path.Combine(Path.GetTempPath(), "valve-" + Guid.NewGuid() + ".csv");
            var views = new Dictionary<string, string[]>();
            string title = null;
            List<string> seen = null;
            // Edit, then Cancel, so none of the changes is stored.
            InHost(app => seen = InForm(app, valve, true, false, form =>
            {
                form.TabControl.SelectedIndex = 1;
                var bom = (ItemRevBomAssignControl)form.TabControl.BomControl;
                EditCell(form, ball.ItemNumber, BomUIMgr.QtyKey, "2");
                // The root row's title cell; the General tab's title box follows it.
                EditCell(form, valve.ItemNumber, BomUIMgr.TitleKey, "Check valve");
                title = DialogScript.Field<TextBox>(form.TabControl.GeneralControl, "m_title").Text;
                bom.Report(csv);
                var combo = DialogScript.Field<ComboBox>(bom, "m_bomViewCombo");
                for (int view = 1; view < combo.Items.Count; view++)
                {
                    combo.SelectedIndex = view;
                    views[combo.Text] = bom.GetExportTable().Rows.Cast<System.Data.DataRow>().Select(r => (string)r[0]).ToArray();
                }
                // The xlsx export fails here and shows the box checked as seen[1].
                bom.Report(Path.ChangeExtension(csv, "xlsx"));
            }, DialogScript.Answer(DialogResult.OK)));

            Assert.Equal("Check valve", title);
            // Only the ball's quantity was edited, so the updated view holds the ball alone and
            // the new view nothing.
            Assert.Equal(new[] { spring.ItemNumber, ball.ItemNumber }, views["All Items"]);
            Assert.Empty(views["New Items"]);
            Assert.Equal(new[] { ball.ItemNumber }, views["Updated Items"]);
            // The root has no quantity and no Detail ID; its children take their positions, 1 and
            // 2.
            Assert.Equal(new[]
            {
                "Level,Number,Revision,Title,State,Quantity,Units,Detail ID",
                "0," + valve.ItemNumber + ",A,Check valve,Work in Progress,,Each,",
                "1," + spring.ItemNumber + ",A,Spring,Work in Progress,1,Each,1",
                "1," + ball.ItemNumber + ",A,\"Ball, steel\",Work in Progress,2,Each,2"
            }, File.ReadAllLines(csv));
            // Excel is not on this system: the export says why
            Assert.StartsWith("The list could not be exported to ", seen[1]);
            // Cancel deleted the edited iteration: the valve is as it was
            Assert.Equal(new[] { 1.0, 1.0 }, Tip(valve).BomLinks.Select(l => l.Quantity));
            File.Delete(csv);
        }

        /// <summary>Types the path into the save dialog's file name and chooses Save.</summary>
        private static Action<Form> Save(string path)
        {
            return form =>
            {
                // a message box in its place is closed, and the test fails on what it said
                var dialog = form.GetType().GetField("owner", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form);
                // With no owning FileDialog, the window is a message box.
                if (dialog == null)
                {
                    form.DialogResult = DialogResult.OK;
                    return;
                }
                ((ComboBox)typeof(FileDialog).GetField("fileNameComboBox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).Text = path;
                ((Button)typeof(FileDialog).GetField("openSaveButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog)).PerformClick();
            };
        }

        [Fact]
        public void ExportWritesTheRowsAndQuantitiesOfTheTreeAndTheListAsCsv()
        {
            SignedIn();
            ItemRevision washer = CreateItem("Washer"), bolt = StoreItem("Bolt", null, Child(washer, 3)), frame = StoreItem("Frame", null, Child(bolt, 2));
            // ChangeExtension keeps the guid, giving frame-<guid>.list.csv next to the tree file.
            string tree = Path.Combine(Path.GetTempPath(), "frame-" + Guid.NewGuid() + ".csv"), list = Path.ChangeExtension(tree, ".list.csv");
            List<string> seen = null;
            // Opened without Edit, then closed with Cancel.
            InHost(app => seen = InForm(app, frame, false, false, form =>
            {
                form.TabControl.SelectedIndex = 1;
                var export = (Button)typeof(ItemRevBomControl).GetField("m_exportButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form.TabControl.BomControl);
                export.PerformClick();
                // The second export is of view 1, which writes the flat list.
                DialogScript.Field<ComboBox>(form.TabControl.BomControl, "m_bomViewCombo").SelectedIndex = 1;
                export.PerformClick();
            }, Save(tree), Save(list)));

            // no Excel here: the save dialog offers CSV, and no box interrupts
            Assert.Equal(new[] { "EditCreateForm", "DialogForm", "DialogForm" }, seen);
            // Detail IDs join the positions down the tree. The washer, at position 1 under the
            // bolt at position 1, is 1.1.
            Assert.Equal(new[]
            {
                "Level,Number,Revision,Title,State,Quantity,Units,Detail ID",
                "0," + frame.ItemNumber + ",A,Frame,Work in Progress,,Each,",
                "1," + bolt.ItemNumber + ",A,Bolt,Work in Progress,2,Each,1",
                "2," + washer.ItemNumber + ",A,Washer,Work in Progress,3,Each,1.1"
            }, File.ReadAllLines(tree));
            // The flat list totals quantities over the tree and leaves out the root: 2 bolts × 3
            // washers = 6 washers.
            Assert.Equal(new[]
            {
                "Number,Revision,Title,State,Quantity,Units",
                bolt.ItemNumber + ",A,Bolt,Work in Progress,2,Each",
                washer.ItemNumber + ",A,Washer,Work in Progress,6,Each"
            }, File.ReadAllLines(list));
            File.Delete(tree);
            File.Delete(list);
        }

        [Fact]
        public void SliderShowsTheBomOfAReleasedRevisionAndTheWhereUsedTabTheParents()
        {
            SignedIn();
            // the children are saved after the battery was made: its revision A holds them from its release on
            ItemRevision battery = CreateItem("Battery"), cap = CreateItem("Cap"), cell = CreateItem("Cell");
            // Revision A gets the cell twice and is released.
            ItemRevision released = ItemDataMgr.Instance.EditItemRevision(battery);
            ItemServices.Instance.SetItemBOMAssociations(released, new List<ItemIterationDependency> { new ItemIterationDependency(released.IterationID, cell.IterationID, 2, 1, false, "Each") });
            released.LifecycleID = ItemUI.LifeCycleDef_Released_StateId;
            ItemDataMgr.Instance.UpdateItems(new List<ItemRevision> { released });
            // The next edit of the released tip is set back to Work in Progress, with the cap
            // added. This is what the form shows as latest.
            ItemRevision revisionB = ItemDataMgr.Instance.EditItemRevision(ItemServices.Instance.GetTipItemRevision(battery.MasterID));
            revisionB.LifecycleID = ItemUI.LifeCycleDef_WIP_StateId;
            ItemServices.Instance.SetItemBOMAssociations(revisionB, new List<ItemIterationDependency>
            {
                new ItemIterationDependency(revisionB.IterationID, cell.IterationID, 2, 1, false, "Each"), new ItemIterationDependency(revisionB.IterationID, cap.IterationID, 1, 2, false, "Each")
            });
            ItemDataMgr.Instance.UpdateItems(new List<ItemRevision> { revisionB });
            // The pack uses the battery 4 times, which is what the where-used tab lists.
            ItemRevision pack = StoreItem("Pack", null, Child(ItemServices.Instance.GetTipItemRevision(battery.MasterID), 4));

            var rows = new Dictionary<string, string[]>();
            string[] whereUsed = null;
            InHost(app => InForm(app, ItemServices.Instance.GetTipItemRevision(battery.MasterID), false, false, form =>
            {
                form.TabControl.SelectedIndex = 1;
                ItemRevBomControl bom = form.TabControl.BomControl;
                var sliderControl = (ItemBomSliderControl)typeof(ItemRevBomControl).GetField("m_slider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bom);
                var slider = DialogScript.Field<Connectivity.Common.GeneralSlider>(sliderControl, "m_revSlider");
                // In this export table, column 1 holds the item number.
                rows["Latest"] = bom.GetExportTable().Rows.Cast<System.Data.DataRow>().Select(r => (string)r[1]).ToArray();
                // Choosing A moves the BOM off the latest revision.
                slider.selectRev("A");
                Assert.False(bom.IsLatetestRevisionDisplayed);
                rows["A"] = bom.GetExportTable().Rows.Cast<System.Data.DataRow>().Select(r => (string)r[1]).ToArray();
                // Tab 2 is where-used.
                form.TabControl.SelectedIndex = 2;
                var tree = DialogScript.Field<DevExpress.XtraTreeList.TreeList>(form.TabControl.WhereUsedControl, "m_treeList");
                whereUsed = Enumerable.Range(0, 2).Select(i => (string)tree.GetNodeByVisibleIndex(i).GetValue(BomUIMgr.NumberKey) + " " + tree.GetNodeByVisibleIndex(i).GetValue(BomUIMgr.QtyKey)).ToArray();
            }));

            Assert.Equal(new[] { battery.ItemNumber, cell.ItemNumber, cap.ItemNumber }, rows["Latest"]);
            Assert.Equal(new[] { battery.ItemNumber, cell.ItemNumber }, rows["A"]);
            // The battery's own row has no quantity.
            Assert.Equal(new[] { battery.ItemNumber + " ", pack.ItemNumber + " 4" }, whereUsed);
        }

        [Fact]
        public void ItemAndBomColumnsAreGivenTogetherAndTheTreeStateSkipsUnknownProperties()
        {
            InHost(app =>
            {
                Connectivity.Common.PropertyProvider provider = ExplorerApp.PropertyManager.GetProviderCache(typeof(ItemUIObject));
                // The BOM columns are defined by the same provider as the item columns.
                foreach (string key in new[] { BomUIMgr.TitleKey, BomUIMgr.QtyKey, BomUIMgr.DetailIdKey, BomUIMgr.LatestObsoleteKey, BomUIMgr.AssocFileKey, BomUIMgr.AssocFileVersionKey, BomUIMgr.BomOrderKey })
                    Assert.NotNull(provider.Definitions[key]);

                var tree = new DevExpress.XtraTreeList.TreeList();
                var customizer = new BomTreeCustomizer(tree, "TestBomTree");
                Directory.CreateDirectory(Path.GetDirectoryName(customizer.StateFile));
                // The saved state names an unknown property between two known ones. Apply skips it
                // and keeps Number's width of 120.
                File.WriteAllText(customizer.StateFile, "<ArrayOfGridColumnData><GridColumnData PropertyKey=\"Number\" Width=\"120\" /><GridColumnData PropertyKey=\"Gone{Internal}\" /><GridColumnData PropertyKey=\"" + BomUIMgr.QtyKey + "\" /></ArrayOfGridColumnData>");
                int applied = 0;
                customizer.CustomizerApplied += (sender, e) => applied++;
                customizer.Apply();
                // Deleted at once, so later runs find no state file.
                File.Delete(customizer.StateFile);
                Assert.Equal(new[] { "Number", "Quantity" }, tree.Columns.Select(c => c.Caption));
                Assert.Equal(120, tree.Columns[0].Width);
                // The event is raised once for each Apply.
                Assert.Equal(1, applied);
            });
        }

        [Fact]
        public void ChangeOrderCheckStatesAreGatheredOverTheWholeTree()
        {
            var tree = new DevExpress.XtraTreeList.TreeList();
            tree.Columns.Add();
            DevExpress.XtraTreeList.Nodes.TreeListNode root = tree.AppendNode(new object[] { "root" }, null);
            root.Tag = new ItemMaster();
            tree.AppendNode(new object[] { "child" }, root).Tag = new ItemMaster();
            // The helper is reached by reflection from the item assembly.
            Type helper = typeof(ItemModule).Assembly.GetType("Connectivity.Explorer.Item.BomViewCommandHelper");
            // the root is checked, its child not
            Connectivity.Explorer.ChangeOrderObjects.Forms.AddRelatedItemsUtils.QueryExplorerObjectCheckStateDelegate query =
                (IExplorerObject obj, out bool hasChecked, out bool hasUnchecked) => { hasChecked = obj == root.Tag; hasUnchecked = obj != root.Tag; };
            // Reflection writes the two out values back into args[2] and args[3].
            object[] args = { query, root, false, false };
            helper.GetMethod("QueryTreeNodeCheckStates").Invoke(null, args);
            // The root is checked and its child is not, so both flags come back true.
            Assert.Equal(new object[] { true, true }, args.Skip(2));

            var changed = new List<IExplorerObject>();
            helper.GetMethod("ChangeNodeCheckState").Invoke(null, new object[]
            {
                (Connectivity.Explorer.ChangeOrderObjects.Forms.AddRelatedItemsUtils.ChangeExplorerObjectCheckStateDelegate)((obj, type) => changed.Add(obj)), root, true, default(ItemRevision.AddToCOTypes)
            });
            // The change reaches both the root and its child.
            Assert.Equal(2, changed.Count);
        }

        [Fact]
        public void ChangeItemNumbersFromTheItemMasterAndTheirRefusals()
        {
            SignedIn();
            ItemRevision first = CreateItem("First"), second = CreateItem("Second"), other = CreateItem("Other");
            // Counted first, to see how many records the changes add.
            int before = VaultServerFixture.Read().Items.Count;
            // types the numbers into the form and chooses OK, for each pair in turn while the form stays open
            Action<Form> type(params string[] numbers) => form => form.BeginInvoke((Action)(() =>
            {
                var grid = DialogScript.Field<DataGridView>(form, "m_numbers");
                // Numbers go in pairs, for the first and second rows. The loop stops once the form
                // has closed.
                for (int n = 0; n < numbers.Length && form.Visible; n += 2)
                {
                    grid.Rows[0].Cells[1].Value = numbers[n];
                    grid.Rows[1].Cells[1].Value = numbers[n + 1];
                    DialogScript.Field<Button>(form, "m_okButton").PerformClick();
                }
            }));
            // the two items selected in the item master
            var selected = new ExplorerSelectionSet(new ItemRevisionExplorerObject(first), new ItemRevisionExplorerObject(second));
            var seen = new List<string>();
            // the same number twice is refused by the form, the number of another item by the server
            using (var script = new DialogScript(type("X-1", "X-1", "X-1", other.ItemNumber), DialogScript.Answer(DialogResult.OK), DialogScript.Answer(DialogResult.OK)))
            {
                // The answers are used in order: the form, the form's own box, then the server's
                // restrictions.
                new ChangeItemNumberCommand().OnExecute(new ExplorerCommandContext(new ExplorerSelectionSet(), selected));
                seen.AddRange(script.Seen);
            }
            // A second opening, with two free numbers, is accepted.
            using (var script = new DialogScript(type("X-1", "X-2")))
                new ChangeItemNumberCommand().OnExecute(new ExplorerCommandContext(new ExplorerSelectionSet(), selected));

            Assert.Equal("The item number \"X-1\" is not valid: each item needs a number, and no two items the same one.", seen[1]);
            Assert.Equal("RestrictionsDialog", seen[2]);
            Assert.Equal(new[] { "X-1", "X-2" }, new[] { first, second }.Select(i => Tip(i).ItemNumber));
            // the refused change left no iteration behind
            Assert.Equal(before + 2, VaultServerFixture.Read().Items.Count);
            Assert.DoesNotContain(VaultServerFixture.Read().Items, i => !i.Committed);
        }

        [Fact]
        public void ShellsPropertyPaneShowsTheLinkedFileAndTheBomRowSelectedInTheForm()
        {
            SignedIn();
            long model = AddFile("Axle.ipt");
            ItemRevision pin = CreateItem("Pin"), axle = StoreItem("Axle", new List<FileAssociation> { Link(model, ItemFileLinkType.Primary) }, Child(pin, 2));
            var shown = new List<VerticalGridBoundObject>();
            InHost(app => InForm(app, axle, false, false, form =>
            {
                // The shell's property pane must be placed in the explorer form.
                var pane = DialogScript.Field<PropertyPane>(app.ExplorerForm, "m_propertyPane");
                Assert.NotNull(pane.Parent);
                DialogScript.Field<ListView>(form.TabControl.GeneralControl.FileLinksControl, "m_list").Focus();
                SelectLink(form, model);
                // While the file list has focus, the pane shows a single object: the linked file.
                shown.Add(((WildcardListItem)DialogScript.Field<ComboBox>(pane, "m_groups").SelectedItem).BoundObjects.Single());
                form.TabControl.SelectedIndex = 1;
                FocusRow(form, pin.ItemNumber, 1);
                // With a BOM row focused, the pane shows that row's item instead.
                shown.Add(((WildcardListItem)DialogScript.Field<ComboBox>(pane, "m_groups").SelectedItem).BoundObjects.Single());
            }));
            Assert.Equal(model, ((Connectivity.Explorer.Document.FileVerticalGridBoundObject)shown[0]).FileVersion.VersionId);
            Assert.Equal(pin.MasterID, ((ItemVerticalGridBoundObject)shown[1]).ItemRevision.MasterID);
        }

        [Fact]
        public void AddInTabIsToldOfTheItemShown()
        {
            SignedIn();
            ItemRevision item = CreateItem("Shown to the add-in");
            string text = null;
            InHost(app => InForm(app, item, false, false, form =>
            {
                // Tab 3 is the add-in's.
                form.TabControl.SelectedIndex = 3;
                text = form.TabControl.SelectedTab.Controls[0].Controls[0].Controls[0].Text;
            }));
            // The add-in shows the item's number and its iteration id.
            Assert.Equal("Selected Item: " + item.ItemNumber + " (id " + item.IterationID + ")", text);
        }
    }
}
