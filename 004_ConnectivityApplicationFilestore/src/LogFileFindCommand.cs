/*
 * Opens the find function of the log viewer when a single LogFile is selected in the navigation
 * pane.
 */
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Admin;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
	public class LogFileFindCommand : ExplorerCommand
	{
		public override void OnExecute(ExplorerCommandContext context)
		{
			if (context.NavSelectionSet == null) return;
			LogFile logFile = context.NavSelectionSet.GetSingleSelection() as LogFile;
            if (logFile == null) return;
            // Find runs on the shared viewer singleton, not on the selected LogFile object.
            LogFileViewerControl.Instance.Find();
		}

		/// <summary>
		/// Starts hidden and disabled so every early return keeps the command off; only a LogFile
		/// selection turns it on.
		/// </summary>
		public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
		{
            commandState.Visible = false;
            commandState.Enabled = false;
            if (context.NavSelectionSet == null) return;

            LogFile logFile = context.NavSelectionSet.GetSingleSelection() as LogFile;
            if (logFile == null) return;

            commandState.Visible = true;
            commandState.Enabled = true;
		}
	}
}
