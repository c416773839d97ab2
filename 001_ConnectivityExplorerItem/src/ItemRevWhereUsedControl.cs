using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Item;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The where-used tab of the item form: the items whose latest iterations use the revision's
    /// item in their BOMs, with the quantity each uses, and the items that use those, all the way
    /// up. A right click opens the rows' context menu.
    /// </summary>
    public class ItemRevWhereUsedControl : UserControl
    {
        /// <summary>
        /// The order here must match the order of the values appended in AddNode.
        /// </summary>
        private static readonly string[] s_columns = { BomUIMgr.NumberKey, "Revision", BomUIMgr.TitleKey, "State", BomUIMgr.QtyKey };

        private readonly TreeList m_treeList = new TreeList { Dock = DockStyle.Fill };
        private ItemUIObject m_root;

        public ItemRevWhereUsedControl()
        {
            PropertyProvider provider = ExplorerApp.PropertyManager.GetProviderCache(typeof(ItemUIObject));
            foreach (string key in s_columns)
            {
                TreeListColumn column = m_treeList.Columns.Add();
                // Without a provider or definition, the caption falls back to the key.
                PropertyDefinition definition = provider != null ? provider.Definitions[key] : null;
                column.FieldName = key;
                column.Caption = definition != null ? definition.DisplayName : key;
            }
            m_treeList.OptionsBehavior.Editable = false;
            m_treeList.MouseUp += (sender, e) => BomTreeDriver.ShowRowMenu(m_treeList, e);
            Controls.Add(m_treeList);
        }

        /// <summary>The rows selected, under the revision's row.</summary>
        public BomSelectionContext Context
        {
            // This is null until SetItemRevision has run.
            get { return m_root != null ? new BomSelectionContext(m_root, m_treeList.Selection.Select(n => n.Tag).OfType<ItemUIObject>().ToList()) : null; }
        }

        /// <summary>Reads where the revision's item is used.</summary>
        public void SetItemRevision(ItemRevisionExplorerObject itemRevision, ComponentMode mode)
        {
            ItemRevision revision = itemRevision.ItemRevision;
            BOMLinkAndRevisions whereUsed = ItemServices.Instance.GetItemWhereUsedLinksAndRevisions(revision.IterationID);
            var links = new List<ItemIterationDependency>();
            // This fills links with the parent links found for the iteration, and AddNode walks
            // them from it.
            whereUsed.GetAllParentLinks(revision.IterationID, links);
            // The root row has quantity 1, and its occurrence path starts with its own master id.
            m_root = new ItemUIObject(itemRevision, 1, 0, false, revision.IterationID, revision.MasterID.ToString(CultureInfo.InvariantCulture), 0, mode);
            // The nodes are loaded in a batch; finally ends the batch even if building the tree
            // throws.
            m_treeList.BeginUnboundLoad();
            try
            {
                m_treeList.ClearNodes();
                AddNode(m_root, null, whereUsed, links, revision.IterationID);
            }
            finally
            {
                m_treeList.EndUnboundLoad();
            }
            m_treeList.ExpandAll();
        }

        private void AddNode(ItemUIObject row, TreeListNode child, BOMLinkAndRevisions whereUsed, List<ItemIterationDependency> links, long iterationId)
        {
            ItemRevision revision = row.ItemRevision.ItemRevision;
            // A parent item is appended beneath the row it uses, so the tree grows upward from the
            // revision. The root's quantity cell is left empty.
            TreeListNode node = m_treeList.AppendNode(new object[]
            {
                revision.ItemNumber, revision.Revision, revision.Title, ItemUI.ItemStateName(revision.LifecycleID), child == null ? null : (object)row.BaseQty
            }, child);
            node.Tag = row;
            // Only links whose child is this iteration lead to the next level.
            foreach (ItemIterationDependency link in links.Where(l => l.ChildItemIterationID == iterationId))
            {
                ItemRevision parent = whereUsed.GetItemRevision(link.ParentItemIterationID);
                // A parent whose master id is already on the path is skipped, so a cycle cannot
                // recurse forever. For example, with path "12/34", master 12 is skipped. The
                // comparison is by whole id, so "1" does not match "12".
                if (row.OccurrencePath.Split('/').Contains(parent.MasterID.ToString(CultureInfo.InvariantCulture)))
                    continue;
                // Parent rows are always READ_MODE, whatever mode the revision was opened in.
                var parentRow = new ItemUIObject(new ItemRevisionExplorerObject(parent), link.Quantity, link.BOMOrder, link.IsStatic, m_root.RootIID,
                    row.OccurrencePath + "/" + parent.MasterID.ToString(CultureInfo.InvariantCulture), 0, ComponentMode.READ_MODE);
                AddNode(parentRow, node, whereUsed, links, parent.IterationID);
            }
        }
    }
}
