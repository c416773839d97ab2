/*
 * Deletes the selected design file link from an item's associated-files control after a yes/no
 * confirmation, and decides when that command is shown and enabled. OnExecute acts only when the
 * active control is an ItemAssocFilesControl with a selected link. It fills the dialog title and
 * message from resource format strings and calls DeleteFileLink only on Yes, showing any exception
 * in a message box. OnUpdate goes up from that control through a TableLayoutPanel to a
 * GeneralControl to read isLatestVersion, and sets enabling and visibility separately.
 */
using System;
using System.Windows.Forms;
using Connectivity.Explorer.Framework;

using Connectivity.Common;
using Connectivity.Explorer.Item;
using Connectivity.Services.Item;
using Connectivity.Explorer.Document;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// This will Delete the file links from the item-file relationship.
    /// </summary>
    public class DeleteFileLinkCommand : Connectivity.Explorer.Item.ItemRevCommandBase
    {
        PromptManager m_manager = Connectivity.Explorer.Document.ExplorerPromptManager.PromptManager;

        public DeleteFileLinkCommand() : base() { }

        public override void OnExecute(ExplorerCommandContext context)
        {
            try
            {
                ItemAssocFilesControl itemAssocFilesControl;
                // With any other active control the command does nothing, so it never acts on a
                // selection from another view.
                if (context.ActiveControl is ItemAssocFilesControl)
                {
                    itemAssocFilesControl = (ItemAssocFilesControl)context.ActiveControl;
                }
                else
                {
                    return;
                }

                FileAssociation fileAssoc = itemAssocFilesControl.SelectedFileLink;
                if (fileAssoc == null)
                {
                    return;
                }

                //  Delete File Links Only
                string title = Resource.IDS_CONFIRMDELETEITEM_DELETECONFIRMTITLE;
                // The title resource is a format string whose placeholder takes the item-file-link
                // wording.
                title = string.Format(title, Resource.IDS_CONFIRMDELETEITEM_DELETECONFIRMTITLEITEMFILELINK);

                string message = Resource.IDS_CONFIRMDELETEITEM_DELETECONFIRMCONTENTITEMFILELINK;
                // The confirmation message names the file whose link will be removed.
                message = string.Format(message, fileAssoc.FileName);

                DialogResult result = CommonMessageBox.Show(message, title, ButtonType.YES_NO);
                // Only an explicit Yes deletes; No or closing the dialog leaves the link in place.
                if (result == DialogResult.Yes)
                {
                    itemAssocFilesControl.DeleteFileLink(fileAssoc);
                }
            }
            catch (System.Exception e)
            {
                CommonMessageBox.Show(e);
            }
        }

        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            // Starts visible but disabled, and each early return below keeps that state.
            commandState.Visible = true;
            commandState.Enabled = false;

            ItemAssocFilesControl itemAssocFilesControl;
            if (context.ActiveControl is ItemAssocFilesControl)
            {
                itemAssocFilesControl = (ItemAssocFilesControl)context.ActiveControl;
            }
            else
            {
                return;
            }

            // The GeneralControl is reached two levels up (control, then TableLayoutPanel, then
            // GeneralControl); if either step fails, the command stays disabled.
            System.Windows.Forms.TableLayoutPanel layoutPanel = itemAssocFilesControl.Parent as System.Windows.Forms.TableLayoutPanel;
            if (layoutPanel == null)
            {
                return;
            }

            GeneralControl generalControl = layoutPanel.Parent as GeneralControl;
            if (generalControl == null)
            {
                return;
            }

            FileAssociation fileAssoc = itemAssocFilesControl.SelectedFileLink;
            if (fileAssoc == null)
            {
                return;
            }

            // Enabled only for a design link on the latest version; for example, a design link on
            // the latest version outside edit mode is enabled here but hidden below.
            if (fileAssoc.Type.Equals(FileAssociation.AssociationType.DESIGN) && generalControl.isLatestVersion)
            {
                commandState.Enabled = true;
            }
            // Hiding does not reset Enabled; outside edit mode, for tertiary links, or for
            // non-design links, the command is simply not shown.
            if (!itemAssocFilesControl.Mode.Equals(ComponentMode.EDIT_MODE) ||
                fileAssoc.FileLinkType.Equals(ItemFileLinkType.TERTIARY) ||
                !fileAssoc.Type.Equals(FileAssociation.AssociationType.DESIGN))
            {
                commandState.Visible = false;
            }
        }
    }
}
