using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Autodesk.Connectivity.WebServices;
using Connectivity.Explorer.Admin;
using Connectivity.Explorer.Item;
using Connectivity.Explorer.Item.Admin;
using Connectivity.Services.Item;
using Connectivity.Services.LifeCyclesAndRevisions;
using ItemExplorerHost;
using VaultServer;
using Xunit;

using UnitOfMeasure = Connectivity.Services.Item.UnitOfMeasure;

namespace Connectivity.Tests
{
    /// <summary>Part 001: the item administration pages and dialogs, on the server stand-in.</summary>
    [Collection("VaultServer")]
    public class ItemAdministrationTests
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so the application is initialized before each
        /// one.
        /// </summary>
        public ItemAdministrationTests()
        {
            new ItemExplorerApplication().Initialize();
        }

        /// <summary>
        /// Fills the sequence dialog's name, file and delimiter boxes. It is one step of a dialog
        /// script for each opening of the dialog.
        /// </summary>
        private static Action<Form> FillScheme(string name, string file, string delimiter)
        {
            return form =>
            {
                DialogScript.Field<TextBox>(form, "m_nameText").Text = name;
                DialogScript.Field<TextBox>(form, "m_fileNameText").Text = file;
                DialogScript.Field<TextBox>(form, "m_changeLimiterText").Text = delimiter;
                // clicked once the script's turn is over, as the click may open a message box
                form.BeginInvoke((Action)DialogScript.Field<Button>(form, "m_okButton").PerformClick);
            };
        }

        [Fact]
        public void RevisionSchemeIsReadFromATextFileOnlyWithDistinctValuesAndAFreeDelimiter()
        {
            // The blanks around "P1" and the empty line are there on purpose: the stored values
            // are trimmed and the empty line is dropped.
            string file = Path.GetTempFileName();
            System.IO.File.WriteAllLines(file, new[] { "  P1 ", "P2", "", "P3" });
            string duplicates = Path.GetTempFileName();
            System.IO.File.WriteAllLines(duplicates, new[] { "X", "X" });
            var page = new ItemsAdminPage();
            page.Initialize(AdminToolRightsTypeEnum.Admin);
            var seen = new List<string>();
            // a refusal's message box, then the dialog given up
            Action<Form> refused = box =>
            {
                // The message box is closed first. The dialog behind it is cancelled later,
                // through its own queue.
                box.DialogResult = DialogResult.OK;
                // Exactly one sequence dialog is open while a refusal is shown.
                Form dialog = System.Windows.Forms.Application.OpenForms.OfType<AddRevisionSequence>().Single();
                dialog.BeginInvoke((Action)(() => dialog.DialogResult = DialogResult.Cancel));
            };
            // The steps match the openings in order. The duplicates are refused, then the
            // delimiter "2", which is a digit and also occurs in "P2". Then "-" is accepted.
            using (var script = new DialogScript(FillScheme("Prototype", duplicates, "."), refused, FillScheme("Prototype", file, "2"), refused, FillScheme("Prototype", file, "-")))
            {
                // AddRevisionScheme is private, so it is called by reflection. There is one call
                // for each opening, three in all.
                for (int n = 0; n < 3; n++)
                    typeof(ItemsAdminPage).GetMethod("AddRevisionScheme", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(page, null);
                seen.AddRange(script.Seen);
            }
            Assert.Equal(new[] { "AddRevisionSequence", "The file contains the same value more than once.", "AddRevisionSequence", "The delimiter must be a single character that is not a digit and does not occur in any value of the sequence.", "AddRevisionSequence" }, seen);
            // Single also shows that neither refused attempt stored a scheme of that name.
            RevisionSchemeRecord scheme = VaultServerFixture.Read().RevisionSchemes.Single(r => r.Name == "Prototype");
            Assert.Equal(new[] { "P1", "P2", "P3" }, scheme.Values);
            Assert.Equal("-", scheme.Delimiter);
        }

        [Fact]
        public void UnitsAreListedByFamilyAndABaseUnitInUseCannotBeDeleted()
        {
            var metrics = new MetricMgr();
            UnitOfMeasure meter = metrics.GetBaseUnitsOfMeasure().Single(u => u.Abbreviation == "m");
            // 1 in = 0.0254 m; giving the meter as base puts the inch into the meter's family.
            UnitOfMeasure inch = metrics.CreateUnitOfMeasure(new UnitOfMeasure { Name = "Inch", Abbreviation = "in", BaseUnitOfMeasureId = meter.Id, ConversionFactor = 0.0254 });
            // as the units dialog does: the base units first, whose symbols the lists show
            metrics.GetBaseUnitsOfMeasure();
            // The family holds the base unit and every unit based on it; the order is not fixed,
            // hence the sort.
            Assert.Equal(new[] { "in", "m", "mm" }, metrics.GetUnitOfMeasureFamily(inch.Id).Select(u => u.Abbreviation).OrderBy(a => a));
            Assert.All(metrics.GetUnitOfMeasureFamily(inch.Id), u => Assert.Equal("m", u.BaseUofMSymbol));

            // The meter is the inch's base, so it cannot be deleted while the inch exists.
            Assert.ThrowsAny<Exception>(() => { metrics.DeleteUnitOfMeasure(meter.Id); });
            // An abbreviation already in use is refused, even with no base unit given.
            Assert.ThrowsAny<Exception>(() => metrics.CreateUnitOfMeasure(new UnitOfMeasure { Name = "Inches", Abbreviation = "in" }));
            metrics.DeleteUnitOfMeasure(inch.Id);
            Assert.DoesNotContain(metrics.GetAllUnitsOfMeasure(), u => u.Abbreviation == "in");
        }

        [Fact]
        public void LifecycleTransitionsStateNamesAndStateSecurityTakeEffect()
        {
            var controller = new ItemLifeCycleController();
            List<LifeCycleDefEx> transitions = controller.GetLifeCycleExtDefs(null);
            LifeCycleDefEx review = transitions.Single(t => t.FromState == "Work in Progress" && t.ToState == "In Review");
            Assert.Equal(6, transitions.Count);
            // The transition's action at first reads the same as action 0.
            Assert.Equal(controller.GetActionDescription(0), controller.GetActionDescription(controller.GetLifeCycleTransitionAction(review)));
            // the action bits are kept, the next-revision bits replaced
            controller.SetLifeCycleTransitionAction(review, 3, 16);
            // 3 and 16 share no bits, so together they give 19.
            Assert.Equal(19, controller.GetLifeCycleTransitionAction(review));

            ItemRevision item = ItemDataMgr.Instance.CreateItemRevision(-1);
            item.LifecycleID = ItemUI.LifeCycleDef_Released_StateId;
            ItemDataMgr.Instance.UpdateItems(new List<ItemRevision> { item });
            Acl acl = LifeCycleServices.Instance.GetItemLifeCycleStatesACL();
            // With state security on and the ACL as read, an edit of the released item is refused.
            LifeCycleServices.Instance.UpdateItemLifeCycleStatesACLAndSecurity(true, acl);
            try
            {
                Exception refusal = Assert.ThrowsAny<Exception>(() => ItemDataMgr.Instance.EditItemRevision(ItemServices.Instance.GetTipItemRevision(item.MasterID)));
                Assert.Equal("The item cannot be edited.", ((Connectivity.Explorer.Framework.RestrictionsDialog.RestrictionReasonPair)ItemRestrictionUtility.GetRestrictionReasonPairs(Connectivity.Common.ExceptionParser.Instance.GetRestrictions(refusal))[0]).Reason);
                // Once the Administrator is allowed, the edit goes through. The new iteration is
                // deleted, so the item stays as it was.
                acl.Entries.Single(e => e.UserName == "Administrator").Allow = true;
                LifeCycleServices.Instance.UpdateItemLifeCycleStatesACLAndSecurity(true, acl);
                ItemDataMgr.Instance.DeleteItemIteration(ItemDataMgr.Instance.EditItemRevision(ItemServices.Instance.GetTipItemRevision(item.MasterID)));
            }
            finally
            {
                // State security is switched off even when an assertion fails, as the server is
                // shared by the collection's tests.
                LifeCycleServices.Instance.UpdateItemLifeCycleStatesACLAndSecurity(false, acl);
            }

            // a state renamed in the names dialog, with the host's item list open
            Host.Run(app =>
            {
                var names = new ItemLifeCycleNamesController();
                ((LifeCyclesSchemeNamedControlled)names.GetScheme(0)).States[2].DisplayName = "Checking";
                names.SyncToServer();
                // the released item's row in the list shows the new name at once
                Assert.Contains("Checking", ((System.Data.DataTable)DialogScript.Field<DevExpress.XtraGrid.GridControl>(app.ExplorerForm.ViewControl, "m_grid").DataSource).Rows.Cast<System.Data.DataRow>().Select(r => r["State"]));
                ((LifeCyclesSchemeNamedControlled)names.GetScheme(0)).States[2].DisplayName = "Released";
                // The old name is put back for the other tests on the shared server.
                names.SyncToServer();
            });
        }

        [Fact]
        public void OptionsWatermarksAndTheErpLinkAreKeptByTheServer()
        {
            var options = new ItemOptionsControl();
            Assert.True(options.Initialize(AdminToolRightsTypeEnum.Admin));
            // Setting the box alone stores the option; no save is called.
            DialogScript.Field<CheckBox>(options, "m_restrictAssignDesignFilesCheckbox").Checked = true;
            Assert.True(VaultServerFixture.Read().RestrictAssignDesignFiles);

            var watermarks = new WatermarkSetupController { Enabled = true };
            var list = new DWFWatermarkList { new WatermarkingParameterExplorerObject(new WatermarkingParameter { LfCycStateId = 2, Text = "RELEASED", FontName = "Arial", FontSize = "Large", Position = "Diagonal" }) };
            watermarks.UpdateDWFWatermarkDefinitions(list);
            Assert.Equal("RELEASED", new WatermarkSetupController().GetDWFWatermarkDefinitions().Single().WatermarkingParameter.Text);
            Assert.True(VaultServerFixture.Read().WatermarkingEnabled);
            // A second definition for the same state (2) is refused.
            list.Add(new WatermarkingParameterExplorerObject(new WatermarkingParameter { LfCycStateId = 2, Text = "AGAIN" }));
            Assert.ThrowsAny<Exception>(() => watermarks.UpdateDWFWatermarkDefinitions(list));

            ERPs.SaveMSMQConfig(new ERP(new MSMQSettings { MachineName = "erp-host", InboundQueue = "items-in", OutboundQueue = "items-out" }));
            Assert.Equal("items-in", ERPs.GetMSMQConfig().Proxy.InboundQueue);
            // The settings are stored, but testing them needs Message Queuing, which this system
            // lacks.
            Exception test = Assert.ThrowsAny<Exception>(() => ERPs.TestMSMQConfig(ERPs.GetMSMQConfig()));
            Assert.Contains("Message Queuing is not installed", test.Message);
        }
    }
}
