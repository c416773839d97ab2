/*
 * Copies the text selected in a log file view to the clipboard. It acts only when a single LogFile
 * is selected in the navigation pane and there is no current view selection.
 */
using System.Windows.Forms;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
	public class CopyLogFileTextCommand : ExplorerCommand
	{
		public override void OnExecute(ExplorerCommandContext context)
		{
			if (context.NavSelectionSet == null) return;
            if (context.CurrentSelectionSet != null) return;

            LogFile logFile = context.NavSelectionSet.GetSingleSelection() as LogFile;
            if (logFile == null) return;
            Clipboard.SetDataObject(logFile.SelectedText);
		}

		/// <summary>
		/// The state is reset to hidden and disabled first, so every early return leaves the
		/// command off.
		/// </summary>
		public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
		{
            commandState.Visible = false;
            commandState.Enabled = false;
            if (context.NavSelectionSet == null) return;
            if (context.CurrentSelectionSet != null) return;

            LogFile logFile = context.NavSelectionSet.GetSingleSelection() as LogFile;
            if (logFile == null) return;

            commandState.Visible = true;
            commandState.Enabled = true;
		}
	}
}
