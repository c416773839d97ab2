/*
 * Saves a selected log file's content to a location picked in a save dialog. Both OnExecute and
 * OnUpdate key on a single LogFile in the navigation selection. ExportFile is public and static,
 * so it can also be called with a LogFile directly.
 */
using System.IO;
using System.Security.AccessControl;
using System.Windows.Forms;
using Connectivity.Branding.Vault;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Admin;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
	public class ExportLogFileCommand : ExplorerCommand
	{
		public override void OnExecute(ExplorerCommandContext context)
		{
			if (context.NavSelectionSet == null) return;
            LogFile logFile = context.NavSelectionSet.GetSingleSelection() as LogFile;
            if (logFile == null) return;
            ExportFile(logFile);
		}

		public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
		{
            // With no navigation selection, the incoming state is left as it is rather than
            // hidden.
            if (context.NavSelectionSet == null) return;

            LogFile logFile = context.NavSelectionSet.GetSingleSelection() as LogFile;
            if (logFile == null)
            {
                commandState.Visible = false;
                commandState.Enabled = false;
                return;
            }

            commandState.Visible = true;
            commandState.Enabled = true;
		}

        /// <summary>
        /// A log that no longer exists is reported with its path, and nothing is written. The
        /// dialog opens in the user's documents folder with the log's name and a filter built from
        /// its extension. Cancel writes nothing, while OK overwrites the chosen file with the log's
        /// full content.
        /// </summary>
        public static void ExportFile(LogFile logFile)
        {
            if(logFile == null || !logFile.Exists)
            {
                ManagerMessageBox.Show(string.Format(Strings.pathDoesnotExist, logFile.FullPath));
                return;
            }
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                dlg.FileName = logFile.FileName;
                dlg.Filter = string.Format(Strings.logFileFilter, logFile.Extension);
                dlg.InitialDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                if(dlg.ShowDialog() == DialogResult.OK)
                {
                    using(StreamWriter sw = new StreamWriter(dlg.FileName))
                    {
                        sw.Write(logFile.FileContent);
                    }
                }
            }
        }
	}
}
