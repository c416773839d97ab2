/*
 * Opens Windows Explorer on the location of a selected item that supports browsing.
 */
using System;
using System.Diagnostics;
using Connectivity.Branding.Vault;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
	public class GoToFolderCommand : ExplorerCommand
	{
		/// <summary>
		/// A missing path is reported instead of opened. The arguments come from the item's
		/// ExplorerCommandLine, and a failure to start explorer.exe is shown in a message box
		/// rather than thrown.
		/// </summary>
		public override void OnExecute(ExplorerCommandContext context)
		{
			if (context.NavSelectionSet == null) return;
			IBrowseInfo file = context.NavSelectionSet.GetSingleSelection() as IBrowseInfo;
            if (file == null) return;
            
            if(!file.Exists)
            {
                ManagerMessageBox.Show(string.Format(Strings.pathDoesnotExist, file.FullPath));
                return;
            }

            try
            {
                Process.Start("explorer.exe", file.ExplorerCommandLine);
            }
            catch(Exception ex)
            {
                ManagerMessageBox.Show(ex);   
            }
		}

		/// <summary>
		/// The command is visible for any browsable selection but enabled only for administrators.
		/// With no navigation selection, the state is left unchanged.
		/// </summary>
		public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
		{
            if (context.NavSelectionSet == null) return;

            IBrowseInfo file = context.NavSelectionSet.GetSingleSelection() as IBrowseInfo;
            if (file == null)
            {
                commandState.Visible = false;
                commandState.Enabled = false;
                return;
            }

            commandState.Visible = true;
            commandState.Enabled = SecurityService.IsAdmin;
		}
	}
}
