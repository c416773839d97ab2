/*
 * Explorer command for item masters whose update handler always shows it but keeps it disabled,
 * and whose execute handler takes no action.
 */
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.ChangeOrderObjects;
using Connectivity.Explorer.ChangeOrderObjects.Forms;
using Connectivity.Services.ChangeOrder;
using Autodesk.Connectivity.WebServices;

namespace Connectivity.Explorer.Item
{
	public class DeleteItemMasterCommand : ExplorerCommand
	{
        public DeleteItemMasterCommand(): base()
		{
		}

		#region ExplorerCommand implementation

		public override void OnExecute(ExplorerCommandContext context)
		{
		}
		/// <summary>
		/// Both flags are set the same way whatever the context holds.
		/// </summary>
		public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
		{
			commandState.Visible = true;
            commandState.Enabled = false;
		}
		#endregion ExplorerCommand implementation
    }
}
