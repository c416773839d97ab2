/*
 * Opens the admin tool form for user administration when an admin chooses the command. The form
 * must initialize its data before it is shown, and the navigation views are refreshed after it
 * closes.
 */
using Connectivity.Explorer.Admin;
using Connectivity.Explorer.Framework;


namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// User Administration Command
    /// </summary>
    public class UserAdministrationCommand : ExplorerCommand
    {
        public UserAdministrationCommand()
        {
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="context">Execution context</param>
        public override void OnExecute(ExplorerCommandContext context)
        {
            if (context == null)
            {
                return;
            }

            // bring up the dialog box
            AdminToolForm adminForm =
                new AdminToolForm(Strings.SettingsDialogTitle);

            // If the form cannot build its data tree it is disposed and never shown, and no
            // refresh happens.
            bool gotDataTree = adminForm.Initialize(AdminToolRightsTypeEnum.Admin);
            if (!gotDataTree)
            {
                adminForm.Dispose();
                return;
            }

            // Modal, so the refresh below waits until the user closes the dialog.
            adminForm.ShowDialog();

            // Refreshes the navigation tree and views once the dialog closes.
            CommandUtil.CommonUtil.RefreshNavigationTreeAndViews();
        }

        #region ExplorerCommand Command overrides

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="context">Current context</param>
        /// <param name="commandState">Command state</param>
        public override void OnUpdate(ExplorerCommandContext context,
            ref ExplorerCommand.CommandState commandState)
        {
            if (context == null || commandState == null)
            {
                return;
            }

            commandState.Visible = true;
            commandState.Enabled = false;
            // The item is always visible but enabled only for admin users.
            commandState.Enabled = SecurityService.IsAdmin;
        }
        #endregion
    }
}
