using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The base of the commands on item revisions: what they select, whether an item form is
    /// open over the selection, and the editable iterations they work on.
    /// </summary>
    public class ItemRevCommandBase : ExplorerCommand
    {
        /// <summary>The item form the command was chosen in; null when it was chosen elsewhere.</summary>
        protected EditCreateForm GetForm(ExplorerCommandContext context)
        {
            var controlObject = context.ActiveControl as EditCreateForm.EditCreateFormControlObject;
            var control = controlObject != null ? controlObject.Control : context.ActiveControl as Control;
            return control != null ? control.FindForm() as EditCreateForm : null;
        }

        protected ItemDataMgr GetItemDataMgr()
        {
            return ItemDataMgr.Instance;
        }

        /// <summary>The revision an explorer object stands for: a revision, or a BOM row's revision.</summary>
        private static ItemRevisionExplorerObject RevisionOf(IExplorerObject obj)
        {
            var uiObject = obj as ItemUIObject;
            return uiObject != null ? uiObject.ItemRevision : obj as ItemRevisionExplorerObject;
        }

        protected ItemRevisionExplorerObject GetItemRevFromSingleSel(ExplorerCommandContext context, bool refresh, bool requireLatest)
        {
            return GetItemRevFromSingleSel(context, refresh, requireLatest, false);
        }

        /// <summary>
        /// The one revision selected; null when the selection is not one revision. With refresh the
        /// revision's values are read again; with requireLatest a revision that is not the item's
        /// latest gives null, and with showMessage the user is told why.
        /// </summary>
        protected ItemRevisionExplorerObject GetItemRevFromSingleSel(ExplorerCommandContext context, bool refresh, bool requireLatest, bool showMessage)
        {
            if (context.CurrentSelectionSet == null || context.CurrentSelectionSet.Objects.Count != 1)
                return null;
            List<ItemRevisionExplorerObject> revisions = GetItemRevsFromMultiSel(context, refresh, showMessage);
            if (revisions == null || revisions.Count != 1)
                return null;
            if (requireLatest && !GetItemDataMgr().IsLatestVersion(revisions[0].ItemRevision, refresh))
            {
                if (showMessage)
                    CommonMessageBox.Show(Resource.IDS_ITEM_NOT_EDITABLE, ExplorerApp.Instance.Title);
                return null;
            }
            return revisions[0];
        }

        /// <summary>
        /// The revisions selected; null when anything else is selected too (with showMessage the
        /// user is told). With refresh each revision's values are read again.
        /// </summary>
        protected List<ItemRevisionExplorerObject> GetItemRevsFromMultiSel(ExplorerCommandContext context, bool refresh, bool showMessage)
        {
            if (context.CurrentSelectionSet == null)
                return null;
            var revisions = new List<ItemRevisionExplorerObject>();
            foreach (IExplorerObject obj in context.CurrentSelectionSet.Objects)
            {
                ItemRevisionExplorerObject revision = RevisionOf(obj);
                if (revision == null)
                {
                    if (showMessage)
                        CommonMessageBox.Show(Resource.IDS_ITEM_NOT_EDITABLE, ExplorerApp.Instance.Title);
                    return null;
                }
                if (refresh && revision.ItemRevision.Committed)
                    revision = new ItemRevisionExplorerObject(ItemServices.Instance.GetItemRevisionByItemIterationId(revision.ItemRevision.IterationID));
                revisions.Add(revision);
            }
            return revisions;
        }

        /// <summary>
        /// An editable iteration of each revision: the one the open form edits, or a new one. A
        /// revision that cannot be edited is left out and its restrictions are shown.
        /// </summary>
        protected List<ItemRevisionExplorerObject> GetEditableItemRevs(ExplorerCommandContext context, List<ItemRevisionExplorerObject> itemRevs, bool editingRev)
        {
            EditCreateForm form = editingRev ? GetForm(context) : null;
            var editable = new List<ItemRevisionExplorerObject>();
            foreach (ItemRevisionExplorerObject itemRev in itemRevs)
            {
                if (form != null && form.GetItemRevision().ItemRevision.MasterID == itemRev.ItemRevision.MasterID)
                {
                    editable.Add(form.GetItemRevision());
                    continue;
                }
                try
                {
                    editable.Add(new ItemRevisionExplorerObject(GetItemDataMgr().EditItemRevision(itemRev.ItemRevision)));
                }
                catch (Exception ex)
                {
                    ItemRestrictionUtility.HandleException(ex, (long)ProductOperations.EditItem);
                }
            }
            return editable;
        }

        /// <summary>An editable iteration of each revision, for a lifecycle change such as effectivity.</summary>
        protected List<ItemRevision> GetEditableItemRevsForLifecycle(ExplorerCommandContext context, List<ItemRevisionExplorerObject> itemRevs)
        {
            return ItemRevisionExplorerObject.ToService(GetEditableItemRevs(context, itemRevs, IsEditingRev(context)));
        }

        /// <summary>Whether one revision (or a BOM row of one) is selected.</summary>
        protected bool EnableSingleItemRev(ExplorerSelectionSet selectionSet)
        {
            return selectionSet != null && selectionSet.Objects.Count == 1 && RevisionOf(selectionSet.Objects[0]) != null;
        }

        /// <summary>Whether one revision, or the item master, is selected.</summary>
        protected bool EnableSingleItem(ExplorerSelectionSet selectionSet)
        {
            return EnableSingleItemRev(selectionSet) || (selectionSet != null && selectionSet.GetSingleSelection(typeof(ItemMaster)) != null);
        }

        /// <summary>Whether revisions, and nothing else, are selected.</summary>
        protected bool EnableMultiItemRev(ExplorerSelectionSet selectionSet)
        {
            return selectionSet != null && selectionSet.Objects.Count > 0 && selectionSet.Objects.All(o => RevisionOf(o) != null);
        }

        /// <summary>Whether the command was chosen in an item form that creates or edits an item.</summary>
        protected bool IsEditCreateMode(ExplorerCommandContext context)
        {
            EditCreateForm form = GetForm(context);
            return form != null && (form.Mode == ComponentMode.NEW_MODE || form.Mode == ComponentMode.EDIT_MODE);
        }

        /// <summary>Whether the command was chosen in an item form that shows an item without changing it.</summary>
        protected bool IsReadOnlyMode(ExplorerCommandContext context)
        {
            EditCreateForm form = GetForm(context);
            return form != null && form.Mode == ComponentMode.READ_MODE;
        }

        protected bool IsEditingRev(ExplorerCommandContext context)
        {
            return IsEditingRev(context, false);
        }

        /// <summary>
        /// Whether the selection holds the revision that the item form it was chosen in edits;
        /// with onlyEditingRev, whether it holds that revision alone.
        /// </summary>
        protected bool IsEditingRev(ExplorerCommandContext context, bool onlyEditingRev)
        {
            if (!IsEditCreateMode(context) || context.CurrentSelectionSet == null)
                return false;
            long editing = GetForm(context).GetItemRevision().ItemRevision.MasterID;
            List<ItemRevisionExplorerObject> selected = context.CurrentSelectionSet.Objects.Select(RevisionOf).Where(r => r != null).ToList();
            bool holds = selected.Any(r => r.ItemRevision.MasterID == editing);
            return onlyEditingRev ? holds && selected.Count == 1 : holds;
        }

        /// <summary>Whether the command was chosen in a window opened over an item form, such as a search for items to add.</summary>
        protected bool IsAdvanceFindDuringEdit(ExplorerCommandContext context)
        {
            var control = context.ActiveControl as Control;
            Form form = control != null ? control.FindForm() : null;
            return form != null && !(form is EditCreateForm) && form.Owner is EditCreateForm;
        }
    }
}
