/*
 * Commands for the selected vault in the filestore console. One toggles the vault between enabled
 * and disabled, and one helper builds its default replication schedules. Disabling asks for
 * confirmation and then calls the site service. Enabling first checks folder permissions, under an
 * impersonated login, at the vault's current NTFS root. If there is no root, or the check reports
 * insufficient permissions, the user is asked for a new location. That location is checked more
 * strictly and enabled with default weekday replication schedules. OnUpdate shows the item only
 * for a selected vault and uses its checked state to show whether the vault is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Windows.Forms;
using Autodesk.DataManagement.Client.Framework.Forms.Currency;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Common;
using Connectivity.Core.Exceptions;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common.Admin;
using Connectivity.Server.Common.Currency;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// EnableAndDisableVaultCommand class used for enabling or disabling the vault depending
    /// on whether the vault is already enabled or not.
    /// </summary>
    public class EnableAndDisableVaultCommand : ExplorerCommand
    {
        /// <summary>
        /// Constructor for EnableDisableVaultCommand
        /// </summary>
        public EnableAndDisableVaultCommand()
        {
        }
        /// <summary>
        /// Overriding the OnExecute method to implement the enabling or disabling of the vault.
        /// </summary>
        /// <param name="context">Resource Context</param>
        public override void OnExecute(ExplorerCommandContext context)
        {
            // A missing context or an empty selection ends the command quietly, with no message
            // and no refresh.
            if (context == null || context.CurrentSelectionSet == null
                    || context.CurrentSelectionSet.GetSingleSelection() == null)
            {
                return;
            }

            bool isVaultEnabled = false;
            string siteName = string.Empty;
            Guid vaultGuid = Guid.Empty;
            string vaultName = string.Empty;
            string filestorePath = string.Empty;

            // A selection that is not a Vault also ends the command without a refresh.
            Vault vault = context.CurrentSelectionSet.GetSingleSelection() as Vault;
            if (vault == null)
            {
                return;
            }

            // All values are captured before the try block, so later dialogs work from a snapshot
            // of the selected vault.
            isVaultEnabled = vault.IsVaultEnabled;
            siteName = ConfigUtil.Instance.LocalSiteName;
            vaultGuid = vault.KnowledgeVaultObject.VaultGuid;
            vaultName = vault.Name;
            filestorePath = vault.NTFSRoot;


            try
            {
                if (isVaultEnabled)
                {
                    // Returning on anything but Yes leaves the method entirely, which also skips
                    // the session reset and refresh at the end.
                    var result = ManagerMessageBox.Show(Resource.ResourceUtil.Format(
                        "disableVaultMessage", siteName), ButtonConfiguration.YesNo);
                    if (result != DialogResult.Yes)
                    {
                        return;
                    }
                    SiteService.DisableVault(vaultGuid);
                    ManagerMessageBox.Show(Strings.vaultDisabledMessage);
                }
                else
                {
                    bool vaultEnabled = false;
                    // With no NTFS root there is nothing to check, so the user must pick a new
                    // filestore location straight away.
                    if (filestorePath == null)
                    {
                        vaultEnabled = EnableVaultAtNewLocation(siteName, vaultName,
                            filestorePath, vaultGuid);
                    }
                    else
                    {
                        try
                        {
                            // Checks only access rights on the existing root. EnableVault gets a
                            // null path and null schedules, so the vault keeps its current
                            // location.
                            RunPermissionCheck(vaultGuid, filestorePath, false);
                            SiteService.EnableVault(vaultGuid, null,
                                SiteValidation.ValidatePath, null);
                            vaultEnabled = true;
                        }
                        catch (EncodableException enEx)
                        {
                            // Only an insufficient-permissions failure falls back to asking for a
                            // new location. Every other code goes on to the outer handler, which
                            // shows it in a message box.
                            if (Convert.ToInt32(enEx.Code)
                                == ErrorEnums.InsufficientFilePermissions)
                            {
                                vaultEnabled = EnableVaultAtNewLocation(siteName, vaultName,
                                   filestorePath, vaultGuid);
                            }
                            else
                            {
                                throw enEx;
                            }
                        }
                    }
                    // vaultEnabled stays false when the user cancels the location dialog, so no
                    // success message is shown. The session reset and refresh still run.
                    if (vaultEnabled)
                    {
                        ManagerMessageBox.Show(Strings.vaultEnabledMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure from disabling, the checks or enabling is shown to the user.
                // Execution then continues to the reset and refresh.
                ManagerMessageBox.Show(ex);
            }

            ConfigUtil.ResetWebSession();
            CommandUtil.CommonUtil.RefreshNavigationTreeAndViews();
        }

        /// <summary>
        /// Overriding the OnUpdate method.
        /// </summary>
        /// <param name="context">Resource Context</param>
        /// <param name="commandState">commandState</param>
        public override void OnUpdate(ExplorerCommandContext context,
            ref ExplorerCommand.CommandState commandState)
        {
            if (context == null || commandState == null)
            {
                return;
            }

            // Everything starts hidden, disabled and unchecked, so any early return below leaves
            // the item hidden.
            commandState.Visible = false;
            commandState.Enabled = false;
            commandState.Checked = false;

            if (context.CurrentSelectionSet == null ||
                context.CurrentSelectionSet.GetSingleSelection() == null)
            {
                return;
            }

            bool isVaultEnabled = false;

            Vault vault = context.CurrentSelectionSet.GetSingleSelection() as Vault;
            if (vault != null)
            {
                isVaultEnabled = vault.IsVaultEnabled;
            }

            if (vault != null)
            {
                commandState.Visible = true;
                // Enabling the toggle needs an admin user and a non-legacy vault whose database
                // exists and has indexing turned on.
                commandState.Enabled = SecurityService.IsAdmin && !vault.IsLegacy &&
                    vault.DoesDbExist && vault.KnowledgeVaultObject.IndexingEnabled;

                // Checked mirrors the current enabled state, so the menu item reads as an on/off
                // toggle.
                commandState.Checked = isVaultEnabled;
            }
        }

        /// <summary>
        /// Asks for a new filestore folder, starting from rootPath. It returns false on cancel and
        /// true once the vault is enabled there. Failures from the checks or from EnableVault
        /// propagate to the caller.
        /// </summary>
        private bool EnableVaultAtNewLocation(string site, string vaultName, string rootPath,
            Guid vaultGuid)
        {
            SetFilestorePathForm workingDirRootShareDlg = new SetFilestorePathForm(vaultName,
                rootPath);
            DialogResult result = workingDirRootShareDlg.ShowDialog();
            if (result != DialogResult.OK)
            {
                return false;
            }
            // A new location gets the strict check, which sets ownership and verifies free space
            // and that no other vault uses the folder.
            RunPermissionCheck(vaultGuid, workingDirRootShareDlg.FilestoreLocation, true);
            SiteService.EnableVault(vaultGuid, workingDirRootShareDlg.FilestoreLocation,
                SiteValidation.ValidatePath,
                GetDefaultReplicationSchedules(vaultGuid));
            // Tells the user about the replication schedule just passed to EnableVault.
            ManagerMessageBox.Show(Resource.ResourceUtil.GetString("syncAtMidnightMsg"));

            return true;
        }

        /// <summary>
        /// Walks the next seven days starting tomorrow and keeps only the weekdays. Any seven
        /// consecutive days contain exactly two weekend days, so the result always has five
        /// entries. For example, run on a Wednesday it yields Thu, Fri, Mon, Tue and Wed. Each
        /// entry starts at that day's date at hour zero with a seven-day span.
        /// </summary>
        internal static EventSchedule[] GetDefaultReplicationSchedules(Guid vaultGuid)
        {
            List<EventSchedule> defaultSchedule = new List<EventSchedule>();
            // Only the date part of each computed day is used, so the current time of day does not
            // shift the schedules.
            DateTime now = DateTime.Now;

            // Syncs on Mon-Fri at midnight.
            for (int c = 1; c <= 7; c++)
            {
                var day = now.AddDays(c);
                if (DayOfWeek.Saturday != day.DayOfWeek && DayOfWeek.Sunday != day.DayOfWeek)
                {
                    EventSchedule schedule = new EventSchedule("Autodesk.Filestore.Replication", vaultGuid,
                        TimeSpan.FromHours(0), TimeSpan.FromDays(7), day.Date);
                    defaultSchedule.Add(schedule);
                }
            }
            return defaultSchedule.ToArray();
        }

        private void RunPermissionCheck(Guid vaultGuid, string path, bool isNewLocation)
        {
            // The credentials come from the process's current Windows identity. They are the
            // identity passed into the permission checks.
            var impersonateUser = new WindowsAccessCredentials(WindowsIdentity.GetCurrent());
            try
            {
                // Login is inside the try, so the finally block calls Logout even if Login or any
                // check throws.
                ImpersonateUser.Instance.Login();

                if (isNewLocation)
                {
                    // Where is deferred, so the store list is fetched only when the validation
                    // callback enumerates it. The current vault's own store is excluded from the
                    // other-vault check.
                    var existingStores = SiteService.GetResourceStores(false).Where(
                        (rs) => { return rs.VaultGuid != vaultGuid; });
                    SecurityUtil.EnsureFilestorePermissions(path,
                        SecurityUtil.EnsureOptions.AccessRights | SecurityUtil.EnsureOptions.SetOwnership, impersonateUser);
                    FilestoreValidation.Validate(path, FilestoreValidation.FilestoreChecks.SpaceAvailable
                        | FilestoreValidation.FilestoreChecks.NotOtherVault, () =>
                        {
                            return existingStores.Cast<IResourceStore>();
                        });
                }
                else
                {
                    // An existing location only needs its access rights ensured; ownership and
                    // free-space checks are not repeated.
                    SecurityUtil.EnsureFilestorePermissions(path,
                        SecurityUtil.EnsureOptions.AccessRights, impersonateUser);
                }
                // Runs for both kinds of location. It checks the folder's sentinel against this
                // vault's GUID.
                FilestoreValidation.ValidateSentinal(path, vaultGuid);
            }
            finally
            {
                ImpersonateUser.Instance.Logout();
            }
        }
    }
}
