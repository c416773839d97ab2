/*
 * Keeps a command visible, but enabled only while the active control is an EditCreateForm whose
 * visible tab is an ItemRevBomControl; executing it does nothing in this class.
 */
using System.Linq;

using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    public class SelectBOMCompareRevisionCommand : ExplorerCommand
    {
        #region Constructor 
        public SelectBOMCompareRevisionCommand()
        {
        }
        #endregion

        #region OnExecute
        /// <summary>
        /// Left empty, so invoking the command has no effect here.
        /// </summary>
        public override void OnExecute(ExplorerCommandContext context)
        {
        }
        #endregion

        #region OnUpdate
        /// <summary>
        /// Checks whether the command is to be enabled, 
        /// from the visible tab of the active form
        /// </summary>
        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            // Starts disabled, and each early return below leaves it disabled.
            commandState.Visible = true;
            commandState.Enabled = false;

            EditCreateForm.EditCreateFormControlObject activeControlObject = context.ActiveControl as EditCreateForm.EditCreateFormControlObject;
            if (null == activeControlObject) return;

            EditCreateForm form = activeControlObject.Control as EditCreateForm;
            if (null == form) return;

            // The result depends on which tab the form shows at the moment OnUpdate runs.
            if (form.TabControl.VisibleControl is ItemRevBomControl)
            {
                commandState.Enabled = true;
            }

        }
        #endregion

    }
}
