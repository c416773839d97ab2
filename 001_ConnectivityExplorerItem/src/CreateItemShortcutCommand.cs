/*
 * Adds a shortcut for the single selected item to the application's shortcut manager. An
 * ItemMaster selection is wrapped directly; any other selection is resolved to an item revision,
 * which is paired with a new ItemMaster. OnUpdate keeps the command visible and enables it only
 * when the selection passes the base class's single-item check.
 */
using System;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Framework.ShortcutMgr;
using Connectivity.Proxies.Utils;

namespace Connectivity.Explorer.Item
{
    [AssociatedObjectType(Type = typeof(ItemRevisionExplorerObject))]
    public class CreateItemShortcutCommand : ItemRevCommandBase
    {
        #region constructor and destructors

        public CreateItemShortcutCommand()
        {
        }

        #endregion //constructor and destructors
        #region command overrides

        public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
        {
            commandState.Visible = true;
            // Only the enabled state depends on the selection; the command is never hidden.
            commandState.Enabled = this.EnableSingleItem(context.CurrentSelectionSet);
        }

        public override void OnExecute(ExplorerCommandContext context)
        {
            try
            {
                Shortcut shortcut = null;
                IExplorerObject selectedObj = context.CurrentSelectionSet.GetSingleSelection();
                // An ItemMaster selection is already a tree node, so it is passed as the
                // shortcut's node with a null revision.
                if (selectedObj is ItemMaster)
                {
                    shortcut = new Shortcut(selectedObj as IExplorerTreenode, null);
                }
                else
                {
                    // If no revision resolves from the selection, item is null, shortcut stays
                    // null and nothing is added.
                    ItemRevisionExplorerObject item = GetItemRevFromSingleSel(context, true, false);
                    if (item != null)
                    {
                        shortcut = new Shortcut(new ItemMaster(), item);
                    }
                }

                if (shortcut != null)
                {
                    ExplorerApp.ShortcutMgr.AddShortcutNode(shortcut);
                }
            }
            catch (Exception e)
            {
                // Any failure while building or adding the shortcut is shown to the user instead
                // of propagating out of the command.
                CommonMessageBox.Show(e);
            }
        }
        #endregion //command overrides
    }
}
