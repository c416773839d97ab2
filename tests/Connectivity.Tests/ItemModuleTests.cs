/*
 * Tests of the item module that drive an explorer host in one of two ways: through its full window
 * and message loop with Host.Run, or signed in without a window with SignedIn. Each test then
 * checks the outcome against the server data read back through VaultServerFixture. Window tests
 * run their steps on the UI thread after the form is shown, and DialogScript answers the modal
 * forms and message boxes that the commands open. Earlier tests leave their items stored, so tests
 * count or pick the records they expect rather than assuming an empty server. Tests that change
 * server-wide settings undo them in finally blocks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Connectivity.Common;
using Connectivity.Common.BatchPlot;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Item;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Item;
using ItemExplorerHost;
using VaultServer;
using Xunit;

namespace Connectivity.Tests
{
    /// <summary>The explorer host of part 001's tests.</summary>
    internal static class Host
    {
        /// <summary>
        /// Runs the host as its user starts it and, once its window shows the item master, the
        /// test's steps in its message loop; then closes it.
        /// </summary>
        public static void Run(Action<ItemExplorerApplication> steps)
        {
            // The handler chain waits for the shell window to load and then for the explorer
            // form's Shown event. BeginInvoke posts the steps so they run inside the message loop
            // after the form is displayed, not during the event itself.
            var app = new ItemExplorerApplication();
            // An exception thrown inside the message loop would not reach the caller, so it is
            // kept here and rethrown after Run returns, wrapped with the original as its inner
            // exception.
            Exception failure = null;
            app.ShellWindowLoaded += (sender, e) => app.ExplorerForm.Shown += (s, args) => app.ExplorerForm.BeginInvoke((Action)(() =>
            {
                try
                {
                    steps(app);
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                // Exit is called whether the steps passed or failed, so the blocking Run below
                // returns in both cases.
                app.Exit();
            }));
            app.Run();
            if (failure != null)
                throw new Exception("The host's steps failed", failure);
        }
    }

    /// <summary>Part 001: the item module in the explorer host, on the server stand-in.</summary>
    [Collection("VaultServer")]
    public class ItemModuleTests
    {
        internal static void InHost(Action<ItemExplorerApplication> steps)
        {
            Host.Run(steps);
        }

        /// <summary>A host signed in, without its window, for the module's services.</summary>
        internal static ItemExplorerApplication SignedIn()
        {
            // Initialize is called without Run, so no window or message loop exists; tests using
            // this host call the module's managers and services directly.
            var app = new ItemExplorerApplication();
            app.Initialize();
            return app;
        }

        /// <summary>Fills the item form as a user would and chooses OK.</summary>
        private static Action<Form> FillItem(string number, string title, int category)
        {
            return form =>
            {
                // Controls are found by their private field names through DialogScript.Field, so
                // renaming any of these fields breaks the script.
                GeneralControl general = ((EditCreateForm)form).TabControl.GeneralControl;
                // A null number leaves the field as the form set it, so the server assigns the
                // number; the first test expects six digits.
                if (number != null)
                    DialogScript.Field<TextBox>(general, "m_number").Text = number;
                DialogScript.Field<TextBox>(general, "m_title").Text = title;
                DialogScript.Field<ComboBox>(general, "m_category").SelectedIndex = category;
                // Writes into the second cell of the first property row; the first test expects
                // this value stored under the property whose system name is Material.
                DialogScript.Field<DataGridView>(general, "m_properties").Rows[0].Cells[1].Value = "Steel";
                DialogScript.Field<Button>(form, "m_okButton").PerformClick();
            };
        }

        private static List<ItemRecord> Items()
        {
            // The data is read again on each call, so a count taken before an action and one taken
            // after differ by exactly what the action stored.
            return VaultServerFixture.Read().Items;
        }

        internal static ItemRevision CreateItem(string title)
        {
            // The item is stored through the data manager without the form, so none of the form's
            // checks run. The returned revision is taken from the explorer object after
            // UpdateItem.
            ItemRevision revision = ItemDataMgr.Instance.CreateItemRevision(-1);
            revision.Title = title;
            var explorerObject = new ItemRevisionExplorerObject(revision);
            ItemDataMgr.Instance.UpdateItem(explorerObject);
            return explorerObject.ItemRevision;
        }

        [Fact]
        public void NewItemIsStoredWithItsNumberTitleAndCategoryAndSelectedInTheList()
        {
            // Skip(before).Single() below then picks the one new record, and it fails if the
            // command stored none or more than one.
            int before = Items().Count;
            InHost(app =>
            {
                var view = (ItemMasterControl)app.ExplorerForm.ViewControl;
                // The using block limits the scripted answers to this one Execute call.
                using (var script = new DialogScript(FillItem(null, "Bracket", 1)))
                    new CreateItemCommand().Execute();

                IExplorerObject selected = view.SelectionSet.GetSingleSelection();
                Assert.Equal("Bracket", ((ItemRevisionExplorerObject)selected).ItemRevision.Title);
            });

            ItemRecord item = Items().Skip(before).Single();
            VaultData data = VaultServerFixture.Read();
            Assert.True(item.Committed);
            Assert.Equal("Bracket", item.Title);
            // Each stored property is resolved to its definition by id to find the Material one;
            // Single throws if none or several match.
            Assert.Equal("Steel", item.Properties.Single(p => data.PropertyDefinitions.Single(d => d.Id == p.DefId).SysName == "Material").Value);
            // Combo box index 1, passed to FillItem above, is expected to be the category named
            // Part.
            Assert.Equal("Part", data.Categories.Single(c => c.Id == item.CategoryId).Name);
            Assert.Matches("^[0-9]{6}$", item.ItemNumber);
        }

        [Fact]
        public void CancelledCreateAndCreateThatTheServerRefusesLeaveNothing()
        {
            CreateItem("Existing");
            // The item just created is assumed to be the last stored record, so its number is
            // already in use.
            string taken = Items().Last().ItemNumber;
            int before = Items().Count;
            var seen = new List<string>();
            InHost(app =>
            {
                // The first run cancels the form; the second is answered with the filled form and
                // then OK for the message box that reports the refusal.
                using (var script = new DialogScript(DialogScript.Answer(DialogResult.Cancel)))
                    new CreateItemCommand().Execute();
                // the number of another item: the form accepts it, the server refuses it on OK
                using (var script = new DialogScript(FillItem(taken, "Copy", 0), DialogScript.Answer(DialogResult.OK)))
                {
                    new CreateItemCommand().Execute();
                    // The script's Seen list is copied out before disposal; its last entry is
                    // expected to be the server's refusal text.
                    seen.AddRange(script.Seen);
                }
            });

            Assert.Equal(before, Items().Count);
            Assert.Equal("Another item has the number.", seen.Last());
        }

        [Fact]
        public void CancelledEditKeepsTheItemListedWithItsCommittedValues()
        {
            InHost(app =>
            {
                var view = (ItemMasterControl)app.ExplorerForm.ViewControl;
                CreateItem("Other");
                ItemRevision item = CreateItem("Kept");
                // Refresh makes the view list both newly stored items before one is selected.
                view.Refresh();
                view.SetSelection(new ItemRevisionExplorerObject(item), null);
                // double click, Edit, Cancel
                using (new DialogScript(form => form.BeginInvoke((Action)(() =>
                {
                    DialogScript.Field<Button>(form, "m_editButton").PerformClick();
                    DialogScript.Field<Button>(form, "m_cancelButton").PerformClick();
                }))))
                    typeof(ItemMasterControl).GetMethod("ShowItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(view, null);

                ItemRevision listed = ((ItemRevisionExplorerObject)view.SelectionSet.GetSingleSelection()).ItemRevision;
                // After the cancel, the selection must still be the same iteration with its
                // committed title.
                Assert.Equal(item.IterationID, listed.IterationID);
                Assert.Equal("Kept", listed.Title);
            });
        }

        [Fact]
        public void FormKeepsAnItemWhoseValuesBreakThePropertyPolicies()
        {
            SignedIn();
            // The definitions are read after SignedIn; the two constraints are then written
            // straight into the server data.
            long title = new ItemObjectType().GetPropertyDefinition("Title(Item,CO)").Id;
            long description = new ItemObjectType().GetPropertyDefinition("Description(Item,CO)").Id;
            VaultServerFixture.Edit(data =>
            {
                data.PropConstraints.Add(new PropConstraintRecord { Id = data.NewId(), PropDefId = title, Type = "StringMinLength", Value = "3" });
                data.PropConstraints.Add(new PropConstraintRecord { Id = data.NewId(), PropDefId = description, Type = "StringCaseSensitivity", Value = "ForceUpperCase" });
            });
            try
            {
                // Refresh reloads the constraints, and the manager is indexed by property
                // definition id and then by constraint type.
                PropConstraintMgr.Instance.Refresh();
                PropertyConstraint constraint = PropConstraintMgr.Instance[title][PropertyConstraintType.StringMinLength][0];
                Assert.Same(constraint, PropConstraintMgr.Instance.GetConstraintById(constraint.ID));
                Assert.Equal("Minimum length: 3", ItemUI.ConstraintDisplay(constraint));
                Assert.Equal("Case: Upper case", ItemUI.ConstraintDisplay(PropConstraintMgr.Instance[description][PropertyConstraintType.StringCaseSensitivity][0]));

                // a title too short, stored without the form's check: the server lists it, the form's check refuses it
                ItemRevision revision = CreateItem("No");
                // "No" has 2 characters, below the minimum of 3, so exactly one failure is
                // expected, on the title; "Long enough" has 11 and passes.
                ConstraintFailure failure = ItemServices.Instance.GetPropConstraintFailuresByMasterIds(new List<long> { revision.MasterID }).Single();
                Assert.Equal(title, failure.PropertyDefinitionId);
                string errors;
                Assert.False(ItemUI.IsValidRevision(new ItemRevisionExplorerObject(revision), out errors));
                Assert.StartsWith("The value of Title does not meet its policy:", errors);
                revision.Title = "Long enough";
                Assert.True(ItemUI.IsValidRevision(new ItemRevisionExplorerObject(revision), out errors));
            }
            finally
            {
                // Every constraint is cleared, not only the two added here, so later tests run
                // without policies.
                VaultServerFixture.Edit(data => data.PropConstraints.Clear());
            }
        }

        [Fact]
        public void ServerRestrictionIsShownWithTheItemAndTheReason()
        {
            SignedIn();
            ItemRevision revision = CreateItem("Locked");
            // The signed-in user checks the revision out, so the second user's EditItem below is
            // refused with a restriction.
            ItemRevision editing = ItemDataMgr.Instance.EditItemRevision(revision);
            VaultServerFixture.AddUser("editor2", "secret", false);
            var security = new SecurityService();
            security.SignIn("editor2", "secret", "Vault");
            // The ticket from the second user's sign-in is copied into the item service's header,
            // so its calls run as that user.
            var other = new ItemService { SecurityHeaderValue = new Autodesk.Connectivity.WebServices.ItemSvc.SecurityHeader { Ticket = security.SecurityHeaderValue.Ticket } };

            Exception refusal = Assert.ThrowsAny<Exception>(() => other.EditItem(revision.RevisionID));
            // The refusal is parsed into restrictions; exactly one restriction and reason pair is
            // expected.
            IList<RestrictionObject> restrictions = ExceptionParser.Instance.GetRestrictions(refusal);
            ArrayList pairs = ItemRestrictionUtility.GetRestrictionReasonPairs(restrictions);
            var pair = (RestrictionsDialog.RestrictionReasonPair)pairs.Cast<object>().Single();
            Assert.Equal("Item " + revision.ItemNumber, pair.Restriction);
            Assert.Equal("The item is locked by Administrator.", pair.Reason);

            RestrictionsDialog dialog = ItemRestrictionUtility.GenerateRestrictionForm(restrictions, (long)ProductOperations.EditItem, true, true);
            Assert.Equal("Edit Item", dialog.Text);
            // The edit iteration is deleted so the item does not stay checked out for later tests.
            ItemDataMgr.Instance.DeleteItemIteration(editing);
        }

        [Fact]
        public void PlotIdentityMakesTheSameRevisionAgainByAddressOrById()
        {
            SignedIn();
            var revision = new ItemRevisionExplorerObject(CreateItem("Plotted"));
            PlotableObjectIdentity identity = revision.PlotIdentity;
            var factory = (IPlotableObjectFactory)Activator.CreateInstance(revision.FactoryType);

            // Three cases: the full identity resolves by address, a null address resolves by id
            // alone, and an address naming another vault gives null.
            Assert.Equal(revision, factory.Create(identity, new PlotableObjectSettings()));
            identity.PlotObjectUri = null;
            Assert.Equal(revision, factory.Create(identity, new PlotableObjectSettings()));
            identity.PlotObjectUri = "vault://localhost/OtherVault/ItemRevision/" + identity.PlotId;
            Assert.Null(factory.Create(identity, new PlotableObjectSettings()));
            Assert.Equal("Released", ItemUI.ItemStateName(ItemUI.LifeCycleDef_Released_StateId));
        }

        [Fact]
        public void PropertyPaneGroupsItemsByCategoryAndLoadsTheirValues()
        {
            SignedIn();
            // Shaft and Gear keep the default category and are counted under General.
            var items = new[] { "Shaft", "Gear" }.Select(t => new ItemRevisionExplorerObject(CreateItem(t))).ToList();
            // Pin is checked out, moved to Part and committed, and its tip revision is read again
            // so the explorer object carries the new category.
            ItemRevision part = ItemDataMgr.Instance.EditItemRevision(CreateItem("Pin"));
            part.CategoryId = VaultServerFixture.Read().Categories.Single(c => c.Name == "Part").Id;
            ItemDataMgr.Instance.UpdateItems(new List<ItemRevision> { part });
            items.Add(new ItemRevisionExplorerObject(ItemServices.Instance.GetTipItemRevision(part.MasterID)));

            var provider = CommonApp.Instance.Services.Get<IVerticalGridProvider, Type>(typeof(ItemRevisionExplorerObject));
            List<VerticalGridBoundObject> bound = items.Select(i => provider.GetBoundObject(i)).ToList();
            // The group texts are sorted so the test does not depend on group order; each text
            // ends with its item count.
            Assert.Equal(new[] { "General (2 items)", "Part (1 items)" }, provider.GetWildcards(bound).Select(w => w.Text).OrderBy(t => t));

            provider.BulkLoadPropertyValues(bound, new List<string>(), 2);
            // The values are expected in the same order as the bound objects.
            Assert.Equal(new object[] { "Shaft", "Gear", "Pin" }, bound.Select(b => b.Values.Single(v => v.Key.SystemName == "Title(Item,CO)").Value));
        }

        [Fact]
        public void ItemSwitchOffHidesGoToItem()
        {
            SignedIn();
            // The item feature is switched off on the server; finally switches both features back
            // on whatever happens.
            ItemCOUIEnablementUtils.Update(new ItemCOUIEnablement { ItemEnabled = false, COEnabled = true });
            try
            {
                ItemCOUIEnablementUtils.GetServerState(false);
                var state = new ExplorerCommand.CommandState { Visible = true };
                // The state starts visible, so the assertion shows that OnUpdate hid the command.
                new GoToAssociatedItemCommand().OnUpdate(new ExplorerCommandContext(new ExplorerSelectionSet(), new ExplorerSelectionSet()), ref state);
                Assert.False(state.Visible);
                Assert.False(VaultServerFixture.Read().ItemEnabled);
            }
            finally
            {
                ItemCOUIEnablementUtils.Update(new ItemCOUIEnablement { ItemEnabled = true, COEnabled = true });
            }
        }
    }
}
