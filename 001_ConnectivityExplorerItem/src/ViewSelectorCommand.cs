/*
 * Enables a command only while the active control is an EditCreateForm whose visible tab is an
 * ItemRevBomControl; the command is always visible and OnExecute is empty.
 */
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using Connectivity.Common;

namespace Connectivity.Explorer.Item
{
    public class ViewSelectorCommand : ExplorerCommand
    {

        public ViewSelectorCommand()
        {

        }

        public override void OnExecute(ExplorerCommandContext context)
        {
        }

        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            commandState.Visible = true;
            // Disabled by default; if the active control is not an EditCreateForm control object,
            // or holds no EditCreateForm, the method returns early with it still disabled.
            commandState.Enabled = false;

            EditCreateForm.EditCreateFormControlObject activeControlObject = context.ActiveControl as EditCreateForm.EditCreateFormControlObject;
            if(null == activeControlObject) return;

            EditCreateForm form = activeControlObject.Control as EditCreateForm;
            if (null == form) return;

            if(form.TabControl.VisibleControl is ItemRevBomControl)
            {
                commandState.Enabled = true;
            }
        }


    }

}
