/*
 * Renumbers one or more selected item revisions through a dialog and then spreads the result.
 * OnExecute picks the editable revisions from the selection, swaps in the open form's own revision
 * object when it has the same master ID, and keeps them in m_editableItemRevs for the helper
 * methods. On OK the changed revisions go to the item data cache and the change list, with an edit
 * form in progress updating its own revision separately. On cancel or failure the editable
 * iterations are deleted through the data manager. OnUpdate sets enablement from the selection,
 * read-only mode and Advance Find state.
 */
namespace Connectivity.Explorer.Item
{
    using System.Collections.Generic;
    using System.Windows.Forms;

    using Connectivity.Explorer.Document;
    using Connectivity.Explorer.Framework;
    using Connectivity.Request.Item;
    using Connectivity.Services.Item;
    using Connectivity.Services.LifeCyclesAndRevisions;

    // **************************************
    // change item number command
    // **************************************
    [AssociatedObjectType(Type = typeof(ItemRevisionExplorerObject))]
    public class ChangeItemNumberCommand : ItemRevCommandBase
    {
        /// <summary>
        /// Set on each execution and read by the processing and delete helpers, so those helpers
        /// only make sense after OnExecute has assigned it.
        /// </summary>
        private List<ItemRevisionExplorerObject> m_editableItemRevs;

        public ChangeItemNumberCommand() : base()
        {
        }

        // ******************************************
        // implement virtual functions
        // ******************************************
        public override void OnExecute(ExplorerCommandContext context)
        {
            try
            {
                //check the change item number allowed or not
                bool bEditingRev = IsEditingRev(context);
                // Only read in the OK branch: when false, the other selected revisions are updated
                // without the form's own revision; when true, only the form's revision steps run.
                bool bSelectedEditingRev = IsEditingRev(context, true);

                // Nothing happens when the selection holds no item revisions or none of them is
                // editable.
                List<ItemRevisionExplorerObject> itemRevs = GetItemRevsFromMultiSel(context, true, true);
                if (itemRevs == null || itemRevs.Count < 1)
                {
                    return;
                }
                m_editableItemRevs = GetEditableItemRevs(context, itemRevs, bEditingRev);
                if (m_editableItemRevs == null || m_editableItemRevs.Count < 1)
                {
                    return;
                }
                EditCreateForm form = GetForm(context);
                long[] masterIds = new long[m_editableItemRevs.Count];
                for (int i = 0; i < m_editableItemRevs.Count; i++)
                {
                    masterIds[i] = m_editableItemRevs[i].ItemRevision.MasterID;
                    // When the form is editing a revision with the same master ID, its own object
                    // replaces the selected one, so the dialog's changes land on the instance the
                    // form displays.
                    if (bEditingRev && (form != null) && (form.GetItemRevision().ItemRevision.MasterID == m_editableItemRevs[i].ItemRevision.MasterID))
                    {
                        m_editableItemRevs[i] = form.GetItemRevision();
                    }
                }

                ItemDataMgr dataMgr = GetItemDataMgr();
                Cursor cur = Cursor.Current;
                try
                {
                    // pop up change item number form
                    List<ItemRevision> editablRevs = ItemRevisionExplorerObject.ToService(m_editableItemRevs);
                    ChangeItemNumberForm dlg = new ChangeItemNumberForm(editablRevs);
                    DialogResult result = dlg.ShowDialog();
                    // The wait cursor is set only after the modal dialog closes, and the finally
                    // block restores the saved cursor whatever happens.
                    Cursor.Current = Cursors.WaitCursor;
                    if (DialogResult.OK == result)
                    {
                        if (form != null)
                        {
                            // handle opened item form
                            if ((form.Mode != ComponentMode.NEW_MODE) && (form.Mode != ComponentMode.EDIT_MODE))
                            {
                                ProcessItemDataChanged(context);
                            }
                            else if (bEditingRev)
                            {
                                if (!bSelectedEditingRev)
                                {
                                    // Selected revisions other than the form's are updated
                                    // normally; the form's own revision is handled below through
                                    // its display number and cache entry.
                                    ProcessItemDataChangedWithoutRootItemRev(context);
                                }
                                // refresh the view control if needed
                                form.SetDisplayNumber(form.GetItemRevision().ItemRevision.ItemNumber);
                                // Only the BOM and where-used tabs re-cache and reset the form's
                                // revision; with any other tab visible only the displayed number
                                // changes. The BOM tab also raises the item number change event
                                // when both its editor and selection context exist, and caches
                                // with the extra true argument.
                                if (form.TabControl.VisibleControl is ItemRevBomControl)
                                {
                                    ItemRevBomControl ctrl = form.TabControl.VisibleControl
                                                                as ItemRevBomControl;
                                    BomUIMgr mgr = (BomUIMgr)ctrl.BomEditor;
                                    BomSelectionContext bomCtx = ctrl.Context;
                                    if ((mgr != null) && (bomCtx != null))
                                    {
                                        mgr.FireItemNumberChangeEvent();
                                    }
                                    dataMgr.AddItemRevisionToCache(form.GetItemRevision().ItemRevision, true);
                                    form.SetItemRevision(form.GetItemRevision());
                                    form.TabControl.GeneralControl.IsResetItemRevision = true;
                                }
                                else if (form.TabControl.VisibleControl is ItemRevWhereUsedControl)
                                {
                                    dataMgr.AddItemRevisionToCache(form.GetItemRevision().ItemRevision);
                                    form.SetItemRevision(form.GetItemRevision());
                                    form.TabControl.GeneralControl.IsResetItemRevision = true;
                                }
                            }
                            else
                            {
                                ProcessItemDataChanged(context);
                            }
                        }
                        else
                        {
                            ProcessItemDataChanged(context);
                        }
                    }
                    else // cancel
                    {
                        // Passes bEditingRev, so when no form revision is being edited every
                        // editable iteration is deleted; otherwise the form's own iteration is
                        // kept.
                        List<ItemRevision> itemRevsNeedDelete = GetItemRevisionsNeedDelete(context,
                                                                    bEditingRev);
                        if (itemRevsNeedDelete != null)
                            dataMgr.DeleteItemIterations(itemRevsNeedDelete);
                    }
                }
                catch (System.Exception ex)
                {
                    // A failure after the dialog opened discards the same iterations as a cancel,
                    // then the error is reported.
                    List<ItemRevision> itemRevsNeedDelete = GetItemRevisionsNeedDelete(context,
                                                                    bEditingRev);
                    if (itemRevsNeedDelete != null)
                        dataMgr.DeleteItemIterations(itemRevsNeedDelete);
                    // process the exceptions
                    ItemRestrictionUtility.HandleException(ex, 5L);
                }
                finally
                {
                    Cursor.Current = cur;
                }

            }
            catch (System.Exception ex)
            {
                // process the exceptions
                ItemRestrictionUtility.HandleException(ex, 5L);
            }
        }


        public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
        {
            commandState.Visible = true;
            // Always visible; enablement starts from the selection check and is then narrowed: in
            // read-only mode it is off while a revision is being edited, otherwise it is off
            // during Advance Find editing.
            bool bEnabled = EnableMultiItemRev(context.CurrentSelectionSet);
            // check if read only mode
            if (IsReadOnlyMode(context))
            {
                commandState.Enabled = bEnabled && (!IsEditingRev(context));
                return;
            }
            // check if disable by Advance Find
            commandState.Enabled = bEnabled && (!IsAdvanceFindDuringEdit(context));
        }

        // ***********************************************
        // changed item data processing function
        // ***********************************************
        private void ProcessItemDataChanged(ExplorerCommandContext context)
        {
            // Pushes every editable revision into the item cache and marks each explorer object as
            // updated in the change list.
            List<ItemRevision> editablRevs = ItemRevisionExplorerObject.ToService(m_editableItemRevs);
            // update items in the cache
            GetItemDataMgr().UpdateItems(editablRevs);
            foreach (ItemRevisionExplorerObject obj in m_editableItemRevs)
            {
                context.ChangeList.OnUpdate(obj, true);
            }
        }

        private void ProcessItemDataChangedWithoutRootItemRev(ExplorerCommandContext context)
        {
            // Revisions are told apart by IterationID, so only the form's own iteration is
            // skipped; a null form revision means nothing is updated.
            ItemRevision revEditing = GetForm(context).GetItemRevision().ItemRevision;
            if (revEditing == null)
            {
                return;
            }
            List<ItemRevisionExplorerObject> itemRevs = new List<ItemRevisionExplorerObject>();
            foreach (ItemRevisionExplorerObject obj in m_editableItemRevs)
            {
                if (obj.ItemRevision.IterationID != revEditing.IterationID)
                {
                    itemRevs.Add(obj);
                }
            }
            List<ItemRevision> editablRevs = ItemRevisionExplorerObject.ToService(itemRevs);
            // update items in the cache
            GetItemDataMgr().UpdateItems(editablRevs);
            foreach (ItemRevisionExplorerObject obj in itemRevs)
            {
                context.ChangeList.OnUpdate(obj, true);
            }
        }

        /// <summary>
        /// Example: with the flag set and three editable revisions, one of them the form's, the
        /// other two are returned; with the flag set and a single editable revision, null is
        /// returned and nothing is deleted; without the flag all editable revisions are returned.
        /// </summary>
        private List<ItemRevision> GetItemRevisionsNeedDelete(ExplorerCommandContext context, bool bSelectedEditingRev)
        {
            if (!bSelectedEditingRev)
            {
                List<ItemRevision> itemRevs = ItemRevisionExplorerObject.ToService(m_editableItemRevs);
                return itemRevs;
            }
            if (m_editableItemRevs.Count > 1)
            {
                ItemRevision revEditing = GetForm(context).GetItemRevision().ItemRevision;
                List<ItemRevision> itemRevs = new List<ItemRevision>();
                foreach (ItemRevisionExplorerObject obj in m_editableItemRevs)
                {
                    if (obj.ItemRevision.IterationID != revEditing.IterationID)
                    {
                        itemRevs.Add(obj.ItemRevision);
                    }
                }
                return itemRevs;
            }
            return null;
        }
    }
}
