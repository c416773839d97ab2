/*
 * Opens the item import wizard from the explorer. Execution checks import permissions against the
 * current vault connection's security context, builds an ImportItemsWizard data model with an
 * ImportItems summary, registers six pages and shows the dialog modally. After the dialog closes,
 * the item master view is refreshed only if the summary holds at least one final item entry.
 * OnUpdate shows and enables the command only when the enableERP app setting is exactly "MSMQ DWF"
 * and the navigation selection yields a single ItemMaster.
 */
using System;
using System.Configuration;
using System.Data;
using System.Text;
using System.Windows.Forms;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Proxies.Replication;
using Connectivity.Proxies.Utils;
using Connectivity.Explorer.ChangeOrderObjects;
using Connectivity.Explorer.Package.ImportExport.Util;
using Connectivity.Proxies.Package;


namespace Connectivity.Explorer.Item
{
    [AssociatedObjectType(Type = typeof(ItemRevisionExplorerObject))]
    public class ImportFromERPCommand : ExplorerCommand
    {
        /// <summary>
        /// Read once in the constructor; a missing key leaves it null, which keeps the command
        /// hidden in OnUpdate.
        /// </summary>
        string EnableERP;

        public ImportFromERPCommand()
        {
            EnableERP = ConfigurationManager.AppSettings["enableERP"];
        }

        public override void OnExecute(ExplorerCommandContext context)
        {
            try
            {
                SecurityContext securityContext = VaultExplorerAppBase.Instance.VaultManager.Connection.SecurityContext;
                // Runs before any UI is built, so an exception here goes to the catch below and
                // the wizard never opens.
                PackageServiceMethods.CheckImportPermissions(securityContext);

                Connectivity.Explorer.Package.ImportExport.Forms.ImportItemsWizard wizardController = new Connectivity.Explorer.Package.ImportExport.Forms.ImportItemsWizard();
                wizardController.SecurityContext = securityContext;

                // The summary is the state inspected after the dialog closes to decide whether the
                // view needs refreshing.
                wizardController.WizardSummary = new Connectivity.Explorer.Package.ImportExport.Objects.Summary();
                wizardController.WizardSummary.SummaryType = Connectivity.Explorer.Package.ImportExport.Objects.Summary.SummaryTypeEnum.ImportItems;

                WizardDialog dlg = new WizardDialog();
                dlg.HelpKey = "ID_ImportERPGeneral.htm";
                dlg.DataModel = wizardController;
                dlg.WizardName = GeneralUtil.ResourceUtil.GetString("WIZARD_Import_Title");
                // Six pages are added in this order, each titled from a resource string and given
                // by type rather than as an instance.
                dlg.AddPage(GeneralUtil.ResourceUtil.GetString("ImportSpecifySourceStep"), typeof(Connectivity.Explorer.Package.ImportExport.Forms.ImportSpecifySourceStep));
                dlg.AddPage(GeneralUtil.ResourceUtil.GetString("ImportSpecifyFileStep"), typeof(Connectivity.Explorer.Package.ImportExport.Forms.ImportSpecifyFileStep));
                dlg.AddPage(GeneralUtil.ResourceUtil.GetString("ImportSpecifyJobStep"), typeof(Connectivity.Explorer.Package.ImportExport.Forms.ImportSpecifyJobStep));
                dlg.AddPage(GeneralUtil.ResourceUtil.GetString("ImportSpecifyMappingStep"), typeof(Connectivity.Explorer.Package.ImportExport.Forms.ImportSpecifyMappingStep));
                dlg.AddPage(GeneralUtil.ResourceUtil.GetString("ImportPreviewResultsStep"), typeof(Connectivity.Explorer.Package.ImportExport.Forms.ImportPreviewResultsStep));
                dlg.AddPage(GeneralUtil.ResourceUtil.GetString("ViewResultsStep"), typeof(Connectivity.Explorer.Package.ImportExport.Forms.ViewImportResultsStep));
                // ShowDialog blocks until the wizard closes, so the check below sees the summary
                // in its final state.
                dlg.ShowDialog();

                // Each null check guards the next access; with no final item info the view is left
                // untouched.
                if (wizardController.WizardSummary != null && wizardController.WizardSummary.FinalItemInfo != null && wizardController.WizardSummary.FinalItemInfo.Count > 0)
                {
                    // The as cast gives null when the current view is not an ItemMasterControl, so
                    // no other view is refreshed.
                    IExplorerControl explorer = ExplorerApp.Application.ExplorerForm.ViewControl as ItemMasterControl;
                    if (explorer != null)
                    {
                        explorer.Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                CommonMessageBox.Show(ex);
            }
        }

        public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
        {
            // Defaults to hidden and disabled; both flags change only when every condition below
            // holds.
            commandState.Visible = false;
            commandState.Enabled = false;
            // The comparison is exact and case-sensitive: a setting of "msmq dwf" or "MSMQ" leaves
            // the command hidden.
            if (EnableERP == "MSMQ DWF")
            {
                // A null navigation selection or one without a single ItemMaster returns early
                // with the command still hidden.
                if (context.NavSelectionSet == null || context.NavSelectionSet.GetSingleSelection(typeof(ItemMaster)) == null)
                {
                    return;
                }

                commandState.Visible = true;
                commandState.Enabled = true;
            }
        }
    }
}
