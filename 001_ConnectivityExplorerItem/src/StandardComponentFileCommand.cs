/*
 * Marks the selected file link in an item's associated-files control as a standard component and
 * shows that state as a checked command. OnExecute builds a copy of the selected FileAssociation
 * with every field kept except the link type, which becomes STANDARD_COMPONENT, and passes it to
 * SetFileLinkType. A link that is already a standard component is left unchanged. OnUpdate finds
 * the owning GeneralControl through the TableLayoutPanel parent, checks the command for
 * standard-component links, enables it only on the latest version in edit mode, and hides and
 * disables it for tertiary or non-design links.
 */
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
	public class StandardComponentFileCommand : ExplorerCommand
	{
		public StandardComponentFileCommand() : base() { }

		public override void OnExecute(ExplorerCommandContext context)
		{
			try
			{
				ItemAssocFilesControl itemAssocFilesControl;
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

				if (fileAssoc.FileLinkType != ItemFileLinkType.STANDARD_COMPONENT)
				{
					// The copy is passed to the control, and the selected FileAssociation object
					// is not modified.
					FileAssociation newFileAssoc = new FileAssociation(fileAssoc.FileIterationID, fileAssoc.FileName, fileAssoc.FileVersion, fileAssoc.Type, fileAssoc.IsPinned, ItemFileLinkType.STANDARD_COMPONENT, fileAssoc.FileCloaked);
					itemAssocFilesControl.SetFileLinkType(newFileAssoc);
				}
			}
			catch (System.Exception e)
			{
				CommonMessageBox.Show(e);
			}
		}

		public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
		{
			commandState.Visible = true;
			commandState.Enabled = false;
			// Starts visible, disabled and unchecked; each early return keeps that state.
			commandState.Checked = false;

			ItemAssocFilesControl itemAssocFilesControl;
			if (context.ActiveControl is ItemAssocFilesControl)
			{
				itemAssocFilesControl = (ItemAssocFilesControl)context.ActiveControl;
			}
			else
			{
				return;
			}

			// If the control's parent is not a TableLayoutPanel inside a GeneralControl, the
			// command stays disabled.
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
			if (fileAssoc.FileLinkType == ItemFileLinkType.STANDARD_COMPONENT)
			{
				commandState.Checked = true;
			}
			// Example: in view mode, or on an older version, the command stays disabled even when
			// it is checked.
			if (generalControl.isLatestVersion && itemAssocFilesControl.Mode.Equals(ComponentMode.EDIT_MODE))
			{
				commandState.Enabled = true;
			}
			// Hiding also forces Enabled off, which overrides the enabling above.
			if (fileAssoc.FileLinkType.Equals(ItemFileLinkType.TERTIARY) ||
				!fileAssoc.Type.Equals(FileAssociation.AssociationType.DESIGN))
			{
				commandState.Visible = false;
				commandState.Enabled = false;
			}
		}
	}
}
