/*
 * A command on an item's associated-files control that sets the selected file link to the
 * primary-sub type. OnUpdate hides the command for primary links and for non-member associations,
 * and checks it when the link is already primary-sub. It enables the command only when the control
 * sits in a TableLayoutPanel inside a GeneralControl showing the latest version, and the control
 * is in edit mode. OnExecute replaces the selected link with a copy whose only change is the link
 * type.
 */
using System;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using Connectivity.Common;

namespace Connectivity.Explorer.Item
{
	public class PrimarySubcomponentFileCommand : ExplorerCommand
	{
		public PrimarySubcomponentFileCommand()
		{
		}

		public override void OnExecute(ExplorerCommandContext context)
		{
			try
			{
				ItemAssocFilesControl itemsPropControl;
				// Any other active control ends the command silently.
				if (context.ActiveControl as ItemAssocFilesControl != null)
				{
					itemsPropControl = (ItemAssocFilesControl)context.ActiveControl;
				}
				else
				{
					return;
				}

				FileAssociation fileAssociation = itemsPropControl.SelectedFileLink;

				if (fileAssociation == null)
				{
					return;
				}

				// A link that is already primary-sub is left as it is, so the command never
				// switches a link back.
				if (fileAssociation.FileLinkType != ItemFileLinkType.PrimarySub)
				{
					// A new association is built from the selected link's fields instead of
					// changing the selected object.
					FileAssociation newLink = new FileAssociation(
						fileAssociation.FileIterationID,
						fileAssociation.FileName,
						fileAssociation.FileVersion,
						fileAssociation.Type,
						fileAssociation.IsPinned,
						ItemFileLinkType.PrimarySub,
						fileAssociation.FileCloaked);

					itemsPropControl.SetFileLinkType(newLink);
				}
			}
			catch (Exception e)
			{
				CommonMessageBox.Show(e);
			}
		}

		/// <summary>
		/// Updates the command state
		/// </summary>
		/// <param name="context"></param>
		/// <param name="commandState"></param>
		public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
		{
			// The command starts visible but disabled and unchecked; each early return keeps that
			// state.
			commandState.Visible = true;
			commandState.Enabled = false;
			commandState.Checked = false;

			ItemAssocFilesControl itemsPropControl;
			if (context.ActiveControl as ItemAssocFilesControl != null)
			{
				itemsPropControl = (ItemAssocFilesControl)context.ActiveControl;
			}
			else
			{
				return;
			}

			FileAssociation fileAssociation = itemsPropControl.SelectedFileLink;

			if (fileAssociation == null)
			{
				return;
			}

			if (fileAssociation.FileLinkType.Equals(ItemFileLinkType.Primary) ||
				!fileAssociation.Type.Equals(FileAssociation.AssociationType.Member))
			{
				// hide command if a linked file is Primary or is not of type Member (e.g. Attachment)
				commandState.Visible = false;
				return;
			}

			if (fileAssociation.FileLinkType == ItemFileLinkType.PrimarySub)
			{
				commandState.Checked = true;
			}

			// The GeneralControl is looked up two parents above the control, through a
			// TableLayoutPanel; any other layout leaves the command disabled.
			if (!(itemsPropControl.Parent is System.Windows.Forms.TableLayoutPanel)) return;
			GeneralControl tabp = ((System.Windows.Forms.TableLayoutPanel)(itemsPropControl.Parent)).Parent as GeneralControl;
			if (tabp == null) return;

			if (tabp.isLatestVersion && itemsPropControl.Mode.Equals(ComponentMode.EDIT_MODE))
			{
				commandState.Enabled = true;
			}
		}
	}
}
