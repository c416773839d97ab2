/*
 * Moves the selected vault's filestore to a new folder. The user picks a destination in a dialog
 * and confirms a warning. The path is checked for canonical form, and a progress command then
 * performs the move while a progress bar is shown. The bar is removed whatever the outcome. The
 * success message and navigation refresh appear only when no exception was raised. OnUpdate keeps
 * the item visible only for a vault selection and enables it for admins on an enabled, non-legacy
 * vault whose database exists.
 */
using System.IO;
using System.Windows.Forms;
using Autodesk.DataManagement.Client.Framework.Forms.Currency;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Common;
using Connectivity.Explorer.Framework;


namespace Connectivity.Application.FilestoreConsole
{
    public class MoveFilestoreCommand : ExplorerCommand
    {
        public MoveFilestoreCommand()
        {
        }

        public override void OnExecute(ExplorerCommandContext context)
        {
            // Exactly one navigation object must be selected; zero or several end the command.
            if (context == null || context.NavSelectionSet == null ||
                context.NavSelectionSet.Objects.Count != 1)
            {
                return;
            }

            Vault vm = (Vault)context.NavSelectionSet.GetSingleSelection();
            if (vm == null)
            {
                return;
            }

            MoveFilestoreForm dlg = new MoveFilestoreForm(vm.NTFSRoot);
            DialogResult result = dlg.ShowDialog();
            if (result != DialogResult.OK)
            {
                return;
            }
            // A second confirmation after the folder dialog; anything but Yes aborts before any
            // work starts.
            result = ManagerMessageBox.Show(Resource.ResourceUtil.GetString("vaultUnlockedMsg"),
                ButtonConfiguration.YesNo);
            if (result != DialogResult.Yes)
            {
                return;
            }
            string filestorePath = dlg.NewFilestore;
            DirectoryInfo info = new DirectoryInfo(filestorePath);
            // DirectoryInfo expands the input to an absolute, normalized path, and the two are
            // compared ignoring case. Any difference means the input was relative or not
            // canonical. For example, C:\a\..\b becomes C:\b and is rejected with an error
            // message.
            if (string.Compare(info.FullName, filestorePath, true) != 0)
            {
                ManagerMessageBox.Show(Resource.ResourceUtil.Format("invalidFolderError", filestorePath));
                return;
            }
            bool hasError = false;
            try
            {
                // init progress bars
                ProgressManager.Instance.InitProgressBar(
                    Resource.ResourceUtil.GetString("progressMoveFSTitle"),
                    Resource.ResourceUtil.GetString("progressMoveFSMsg"));

                // The vault's name is appended as a subfolder. For example, D:\Stores with vault
                // Design moves the files into D:\Stores\Design.
                filestorePath = Path.Combine(filestorePath, vm.Name);

                MoveFileStoreProgressCommand moveFSProgressCommand =
                    new MoveFileStoreProgressCommand(vm.KnowledgeVaultObject, filestorePath);
                moveFSProgressCommand.Execute();
            }
            catch (System.Exception e)
            {
                hasError = true;
                ManagerMessageBox.Show(e);
            }
            finally
            {
                // remove the progress bars
                ProgressManager.Instance.DestroyProgressBar();
            }
            // On error the message was already shown and the progress bar removed by finally, so
            // only the success message and refresh are skipped.
            if (hasError)
            {
                return;
            }

            ManagerMessageBox.Show(Resource.ResourceUtil.GetString("movedFilestoreMsg"));

            CommandUtil.CommonUtil.RefreshNavigationTreeAndViews();
        }

        public override void OnUpdate(ExplorerCommandContext context,
            ref ExplorerCommand.CommandState commandState)
        {
            if (context == null || commandState == null)
            {
                return;
            }

            commandState.Enabled = false;
            // Visible starts true so that a null navigation selection returns with the item shown
            // but disabled.
            commandState.Visible = true;

            if (context.NavSelectionSet == null)
            {
                return;
            }

            Vault vault = context.NavSelectionSet.GetSingleSelection(typeof(Vault)) as Vault;


            // Once a selection set exists, the item is hidden unless the single selection is a
            // Vault.
            commandState.Visible = vault != null;

            // The null test comes first, so the vault's properties are never read when nothing is
            // selected.
            commandState.Enabled = vault != null && SecurityService.IsAdmin &&
                vault.DoesDbExist && vault.IsVaultEnabled && vault.IsLegacy == false;
        }
    }
}
