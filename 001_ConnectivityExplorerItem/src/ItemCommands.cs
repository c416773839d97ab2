/*
 * Explorer commands for items: a view-in-window variant, navigation from a selected file, file
 * version or item revision to an item revision, creation of a new item, and editing of a
 * revision's attachments. GoToAssociatedItemCommand, CreateItemCommand and AttachmentsCommand each
 * use OnUpdate to set visibility and enablement from the selection, and OnExecute to act on that
 * selection. Creating an item and editing attachments both work on a freshly stamped iteration
 * from ItemDataMgr. That iteration is committed with UpdateItem when the dialog returns OK and
 * deleted with DeleteItemIteration on cancel or error. Errors are caught inside OnExecute and
 * passed to CommonMessageBox or ItemRestrictionUtility instead of escaping to the caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Connectivity.ClientShared.Doc.API;
using Connectivity.Common;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Document.Objects;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Framework.ShortcutMgr;
using Shortcut = Connectivity.Explorer.Framework.ShortcutMgr.Shortcut;
using Connectivity.Explorer.ChangeOrderObjects.Objects;
using Connectivity.Services.Item;
using Connectivity.Services.Document;
using Connectivity.Request.Foundation.Requests.Categories;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Command to view file in new window
    /// </summary>
    public class ItemViewFileInWindowCommand : ViewInWindowCommand
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ItemViewFileInWindowCommand()
            : base(false, true)
        {
        }
    }

    /// <summary>
    /// Go To Item command
    /// </summary>
    [AssociatedObjectTypeAttribute(Type = typeof(FileExplorerObject))]
    [AssociatedObjectTypeAttribute(Type = typeof(FileVersionExplorerObject))]
    public class GoToAssociatedItemCommand : ExplorerCommand
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public GoToAssociatedItemCommand()
        {
        }

        /// <summary>
        /// When overridden in a derived class, gives command a chance to update its status when selection changes.
        /// </summary>
        /// <param name="context">Command context containing information about the selection etc.</param>
        /// <param name="commandState">object that keeps track of the status of a command</param>
        public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
        {
            // While items are disabled in the cache the command is hidden entirely. Otherwise it
            // is shown and starts disabled, and only the cases matched below enable it.
            if (!ItemCOUIEnablementCache.Instance.ItemEnabled)    // do not show command if item is not enabled
            {
                commandState.Visible = false;
                return;
            }
            commandState.Visible = true;
            commandState.Enabled = false;

            ExplorerSelectionSet selectionSet = context.CurrentSelectionSet;

            if (selectionSet == null)
            {
                return;
            }

            // Navigation needs exactly one target, so zero or several selected objects leave the
            // command disabled.
            if (selectionSet.Objects.Count != 1)
            {
                commandState.Enabled = false;
                return;
            }

            object ExplorerObjType = selectionSet.Objects[0];
            // Types are compared with GetType() equality, so only these exact classes match; a
            // subclass of any of them falls through every branch and stays disabled.
            if (ExplorerObjType.GetType() == typeof(FileExplorerObject) || ExplorerObjType.GetType() == typeof(FileVersionExplorerObject))
            {
                File file = null;
                if (selectionSet.Objects[0] is FileExplorerObject)
                {
                    file = (selectionSet.Objects[0] as FileExplorerObject).File;
                }
                else if (selectionSet.Objects[0] is FileVersionExplorerObject)
                {
                    FileVersionExplorerObject fileVersionExplorerObject = selectionSet.Objects[0] as FileVersionExplorerObject;
                    file = fileVersionExplorerObject.FileVersion.File;
                }

                file.Name.ToLower();

                // Any selected file or file version enables the command without checking whether
                // it has item links; OnExecute does that lookup and reports when none exist.
                commandState.Enabled = true;
            }
            else if (ExplorerObjType.GetType() == typeof(ItemRevisionExplorerObject))
            {
                ItemRevisionExplorerObject itemRevExplorerObject = selectionSet.Objects[0] as ItemRevisionExplorerObject;
                if (itemRevExplorerObject != null)
                {
                    commandState.Enabled = true;
                }
            }
            else if (ExplorerObjType.GetType() == typeof(ItemUIObject))
            {
                ItemUIObject itemUIObject = selectionSet.Objects[0] as ItemUIObject;
                // An ItemUIObject enables the command only when it carries a revision, since
                // OnExecute navigates to that revision.
                if (itemUIObject != null && itemUIObject.ItemRevision != null)
                {
                    commandState.Enabled = true;
                }
            }
        }

        /// <summary>
        /// When overridden in a derived class, executes the command.
        /// </summary>
        /// <param name="context">Command context containing information about the selection etc.</param>
        public override void OnExecute(ExplorerCommandContext context)
        {
           
            try
            {
                ExplorerSelectionSet selectionSet = context.CurrentSelectionSet;
                if (selectionSet == null)
                {
                    return;
                }
                ItemRevisionExplorerObject itemRevExplorerObject = null;

                // Objects[0] is read without a count check; this relies on OnUpdate enabling the
                // command only for a single selected object.
                object ExplorerObjType = selectionSet.Objects[0];
                if (ExplorerObjType.GetType() == typeof(ItemRevisionExplorerObject))
                {
                    itemRevExplorerObject = selectionSet.Objects[0] as ItemRevisionExplorerObject;
                }
                else if (ExplorerObjType.GetType() == typeof(ItemUIObject))
                {
                    ItemUIObject itemUIObject = selectionSet.Objects[0] as ItemUIObject;
                    if (itemUIObject != null)
                    {
                        itemRevExplorerObject = itemUIObject.ItemRevision;
                    }
                }
                else if (ExplorerObjType.GetType() == typeof(FileExplorerObject) || ExplorerObjType.GetType() == typeof(FileVersionExplorerObject))
                {
                    File file = null;
                    // The file version case is tried first; anything else that reaches this branch
                    // is a FileExplorerObject, given the exact-type test above.
                    FileVersionExplorerObject fileVersionExplorerObject = selectionSet.Objects[0] as FileVersionExplorerObject;
                    if (fileVersionExplorerObject != null)
                    {
                        file = fileVersionExplorerObject.FileVersion.File;
                    }
                    else
                    {
                        file = (selectionSet.Objects[0] as FileExplorerObject).File;
                    }

                    // Linked item revisions are looked up by the VersionId of the file's
                    // FileVersion, whichever explorer object the file came from.
                    List<ItemRevision> itemRevisions = ItemServices.Instance.GetItemRevisionsByFileId(file.FileVersion.VersionId);
                    // Zero links shows an error and stops, and one link is used directly. Several
                    // links let the user pick in ItemFileLinksForm; cancelling that picker leaves
                    // the revision null, so nothing further happens.
                    if (itemRevisions == null || itemRevisions.Count == 0)
                    {
                       

                        string TitleValue = Resource.IDS_ERROR;

                        string Message = Resource.IDS_NO_ASSOC_ITEMS;

                        MessageBox.Show(Message, TitleValue, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                    else if (itemRevisions.Count == 1)
                    {
                        itemRevExplorerObject = new ItemRevisionExplorerObject(itemRevisions[0]);
                    }
                    else
                    {
                        ItemFileLinksForm itemFileLinksForm = new ItemFileLinksForm(file, itemRevisions);
                        if (itemFileLinksForm.ShowDialog() == DialogResult.OK)
                        {
                            itemRevExplorerObject = new ItemRevisionExplorerObject(itemFileLinksForm.SelectedItem);
                        }
                    }
                }

                if (null != itemRevExplorerObject)
                {
                    ItemDataMgr itemDataManager = GetItemDataMgr();
                    if (itemDataManager == null)
                    {
                        // A missing manager is turned into an exception so that the catch below
                        // reports it.
                        throw new Exception();
                    }
                    // A revision that is not the latest is replaced by the tip revision of the
                    // same master, so navigation lands on the current revision.
                    if (!itemDataManager.IsLatestVersion(itemRevExplorerObject.ItemRevision, true))
                    {
                        ItemRevision latestItem = ItemServices.Instance.GetTipItemRevision(itemRevExplorerObject.ItemRevision.MasterID);
                        itemRevExplorerObject = new ItemRevisionExplorerObject(latestItem);
                    }

                    // The shortcut pairs the item master node as its navigation context with the
                    // chosen revision as its view context, and Select is then invoked on it with
                    // no selection callback.
                    LocationContext navigationContext = new LocationContext(new ItemMaster());
                    LocationContext viewCtx = new LocationContext(itemRevExplorerObject);

                    Shortcut shortcut = new Shortcut();
                    shortcut.ViewContext = viewCtx;
                    shortcut.NavigationContext = navigationContext;
                    shortcut.Select((SetSelectionCallback)null);

                    // Keyboard focus then goes to the first DevExpress grid among the view's
                    // direct child controls; grids nested deeper are not searched.
                    foreach (Control control in ExplorerApp.Application.ExplorerForm.ViewControl.Control.Controls)
                    {
                        if (control is DevExpress.XtraGrid.GridControl)
                        {
                            control.Focus();
                            break;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                CommonMessageBox.Show(exception);
            }
        }


        /// <summary>
        /// Method to get Instance of item manager object
        /// </summary>
        /// <returns></returns>
        private ItemDataMgr GetItemDataMgr()
        {
            return ItemDataMgr.Instance;
        }
    }

    /// <summary>
    /// Create Item command object
    /// </summary>
    [AssociatedObjectType(Type = typeof(ItemRevisionExplorerObject))]
    public class CreateItemCommand : ExplorerCommand
    {
        /// <summary>
        /// Kept in fields so the catch block can delete an iteration that was already stamped when
        /// a later step throws.
        /// </summary>
        ItemRevision m_itemRevision = null;
        ItemDataMgr m_itemDataMgr = null;

        /// <summary>
        /// Constructor
        /// </summary>
        public CreateItemCommand()
        {

        }

        /// <summary>
        /// When overridden in a derived class, executes the command.
        /// </summary>
        /// <param name="context">object that has information about command to be executed</param>
        public override void OnExecute(ExplorerCommandContext context)
        {
            try
            {
                m_itemDataMgr = GetItemDataMgr();
                if (m_itemDataMgr == null)
                {
                    throw new Exception();
                }

                // The value -1 is passed to CreateItemRevision when the server returns no default
                // ITEM category.
                long catID = -1;

                // Get default item category id
                GetDefaultCategory ItemCats = new GetDefaultCategory("ITEM");
                RequestRuntimeManager.Instance.RequestExecutor.Execute(ItemCats);
                if (ItemCats.Result != null)
                {
                    catID = ItemCats.Result.ID;
                }

                 // A null result ends the command quietly, with nothing to clean up.
                 m_itemRevision = m_itemDataMgr.CreateItemRevision(catID);
         
                if (m_itemRevision == null)
                {
                    return;
                }

                // We need to refresh cache always.
                PropertyProvider propertyProvider = ExplorerApp.PropertyManager.GetProviderCache(typeof(ItemRevisionExplorerObject));
                if (null != propertyProvider)
                {
                    // The item revision property definitions are reloaded on every run, before the
                    // edit form is opened.
                    propertyProvider.ReloadDefinitions();
                }

                EditCreateForm editCreateForm = new EditCreateForm();
                editCreateForm.ExplorerDataModel = m_itemDataMgr;
                editCreateForm.SetMode(ComponentMode.NEW_MODE);
                editCreateForm.SetItemRevision(new ItemRevisionExplorerObject(m_itemRevision));

                // OK commits the edited revision and, when a view control exists, reports it to
                // the change list as an addition. Any other dialog result deletes the stamped
                // iteration so no unused item is left behind.
                if (DialogResult.OK == editCreateForm.ShowDialog())
                {
                    m_itemDataMgr.UpdateItem(editCreateForm.GetItemRevision());
                    if (ExplorerApp.Application.ExplorerForm.ViewControl != null)
                    {
                        context.ChangeList.OnAddition(editCreateForm.GetItemRevision(), null);
                    }
                }
                else
                {   // delete the iteration stamped....
                    ItemDataMgr.Instance.DeleteItemIteration(editCreateForm.GetItemRevision().ItemRevision);
                }

                editCreateForm.Dispose();
            }
            catch (Exception exception)
            {
                // delete the iteration stamped....
                if (m_itemRevision != null && m_itemDataMgr != null)
                {
                    m_itemDataMgr.DeleteItemIteration(m_itemRevision);
                }

                CommonMessageBox.Show(exception);
            }
        }

        /// <summary>
        /// When overridden in a derived class, gives command a chance to update its status when selection changes.
        /// </summary>
        /// <param name="context">object that has information about command to be updated</param>
        /// <param name="commandState"> object that gives the status of command  </param>
        public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
        {
            // This command reads the navigation selection, not the current selection. It becomes
            // visible and enabled only when GetSingleSelection returns an ItemMaster there;
            // otherwise commandState is left as it came in.
            ExplorerSelectionSet selSet = context.NavSelectionSet;
            if (selSet == null)
            {
                return;
            }

            IExplorerObject contextObj = selSet.GetSingleSelection(typeof(ItemMaster));

            if (null == contextObj)
            {
                return;
            }

            commandState.Visible = true;
            commandState.Enabled = true;
        }

        /// <summary>
        /// Method to get Instance of item manager object
        /// </summary>
        /// <returns></returns>
        private ItemDataMgr GetItemDataMgr()
        {
            return ItemDataMgr.Instance;
        }
    }

    /// <summary>
    /// AttachmentsCommand object
    /// </summary>
    [AssociatedObjectType(Type = typeof(ItemRevisionExplorerObject))]
    public class AttachmentsCommand : ItemRevCommandBase
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public AttachmentsCommand()
        {
        }

        /// <summary>
        /// When overridden in a derived class, executes the command.
        /// </summary>
        /// <param name="context">object that has information about command to be executed</param>
        public override void OnExecute(ExplorerCommandContext context)
        {
            try
            {                
                // check if user in add-in mode pressed edit.
                EditCreateForm frm = GetForm(context);
                // isEditing holds while an edit/create form taken from the context is in NEW or
                // EDIT mode. The combination isEditing && !isRevChanging is passed on to
                // GetItemRevFromSingleSel.
                bool isEditing = (null != frm) && (frm.Mode == ComponentMode.NEW_MODE || frm.Mode == ComponentMode.EDIT_MODE);
                bool isRevChanging = IsEditingRev(context);
                
                ItemRevisionExplorerObject itemRev = GetItemRevFromSingleSel(context, true, (isEditing && !isRevChanging), true);
                ItemRevision newItemRev = null;
                if (null == itemRev)
                {
                    return;
                }

                ItemDataMgr idm = GetItemDataMgr();

                if (null != frm)
                {
                    // When a form is open and its revision is being changed, attachments are
                    // edited on the form's own revision in the form's mode, and no new iteration
                    // is created. On OK only the form's attachment tab is reloaded.
                    if (isRevChanging) // do TEMPORARY edit without writing through server
                    {
                        using (ItemAttachmentForm aform = new ItemAttachmentForm(frm.GetItemRevision().ItemRevision, idm, frm.Mode, context))
                        {
                            aform.ShowDialog();

                            if (aform.DialogResult == DialogResult.OK)
                            {
                                frm.TabControl.ReloadAttachments();
                            }
                            return; // done
                        }
                    }
                }
                
                // otherwise get new iteration and edit.
                newItemRev = idm.EditItemRevision(itemRev.ItemRevision);
                if (null == newItemRev)
                {
                    return;
                }
                
                // This inner catch deletes the stamped iteration before handling the error, so a
                // failure in the dialog or commit leaves no stray iteration. Errors thrown before
                // the iteration exists go to the outer catch, which has nothing to delete.
                try
                {
                    using (ItemAttachmentForm form = new ItemAttachmentForm(newItemRev, idm, ComponentMode.EDIT_MODE, context))
                    {
                        // OK refreshes the open form's attachment tab, saves the new iteration
                        // through UpdateItem and notifies the change list of the update.
                        // Cancelling deletes the stamped iteration instead.
                        if (DialogResult.OK == form.ShowDialog())
                        {
                            if (null != frm && !isRevChanging)
                            {
                                frm.TabControl.ReloadAttachments();
                            }
                            idm.UpdateItem(new ItemRevisionExplorerObject(newItemRev));
                            if (context != null)
                            {
                                context.ChangeList.OnUpdate(new ItemRevisionExplorerObject(newItemRev), true);                                
                            }
                        }
                        else
                        {   // delete the iteration stamped....
                            idm.DeleteItemIteration(newItemRev);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // delete the iteration stamped....
                    idm.DeleteItemIteration(newItemRev);
                    ItemRestrictionUtility.HandleException(ex, ItemRestrictionUtility.LifeCycleTransitionChangeRestriction.CheckRestrictedTransitionForEdit);
                }                
            }
            catch (Exception ex)
            {
                ItemRestrictionUtility.HandleException(ex, ItemRestrictionUtility.LifeCycleTransitionChangeRestriction.CheckRestrictedTransitionForEdit);
            }
        }

        /// <summary>
        /// When overridden in a derived class, gives command a chance to update its status when selection changes.
        /// </summary>
        /// <param name="context">object that has information about command to be updated</param>
        /// <param name="commandState"> object that gives the status of command  </param>
        public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
        {
            commandState.Visible = true;
            // More than one selected object disables the command. Otherwise EnableSingleItemRev
            // decides, and the command also stays disabled while IsAdvanceFindDuringEdit returns
            // true.
            if (context.CurrentSelectionSet != null && context.CurrentSelectionSet.Objects.Count > 1)
            {
                commandState.Enabled = false;
                return;
            }
            bool newstate = EnableSingleItemRev(context.CurrentSelectionSet);
            commandState.Enabled = (newstate && !IsAdvanceFindDuringEdit(context)); 
        }
    }
}
