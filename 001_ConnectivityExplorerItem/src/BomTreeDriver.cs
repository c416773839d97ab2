using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Shows a BOM in a tree list: the root's row with the rows under it, all the way down or the
    /// first level only, in the columns its customizer keeps. The quantities of the rows directly
    /// under the root and the root's title can be edited while the BOM can be changed; a cell
    /// edited is reported by CellValueChanged. A right click opens the rows' context menu.
    /// </summary>
    public class BomTreeDriver
    {
        public delegate void CellValueChangedHandler(BomTreeDriver sender, DevExpress.XtraTreeList.CellValueChangedEventArgs e);

        private readonly TreeList m_treeList;
        private readonly BomUIMgr m_bomUIMgr;
        private readonly BomTreeCustomizer m_customizer;

        public BomTreeDriver(TreeList treeList, BomUIMgr bomUIMgr, string contextName)
        {
            m_treeList = treeList;
            m_bomUIMgr = bomUIMgr;
            EnableExplorerObjectMenus = true;
            BomTreeStage = -1;
            m_customizer = new BomTreeCustomizer(treeList, contextName);
            m_customizer.DefaultColumns.AddRange(new[] { BomUIMgr.NumberKey, "Revision", BomUIMgr.TitleKey, "State", BomUIMgr.QtyKey, "Units", BomUIMgr.DetailIdKey });
            m_customizer.Apply();
            m_treeList.CellValueChanged += (sender, e) =>
            {
                if (CellValueChanged != null)
                    CellValueChanged(this, e);
            };
            m_treeList.ShowingEditor += (sender, e) => e.Cancel = !CanEdit(m_treeList.FocusedNode, m_treeList.FocusedColumn);
            m_treeList.MouseUp += OnMouseUp;
        }

        public event CellValueChangedHandler CellValueChanged;

        /// <summary>Whether a right click on a row opens the rows' context menu.</summary>
        public bool EnableExplorerObjectMenus { get; set; }

        /// <summary>The step of the wizard the tree is shown in (a PromoteStage); -1 outside a wizard. Items previewed cannot be edited.</summary>
        public int BomTreeStage { get; set; }

        /// <summary>Whether only the rows directly under the root are shown.</summary>
        public bool FirstLevelOnly { get; set; }

        /// <summary>Shows the BOM's rows anew, keeping the focused row's item focused.</summary>
        public void Populate()
        {
            ItemUIObject focused = FocusedObject;
            m_treeList.BeginUnboundLoad();
            try
            {
                m_treeList.ClearNodes();
                if (m_bomUIMgr.Root != null)
                    AddNode(m_bomUIMgr.Root, null);
            }
            finally
            {
                m_treeList.EndUnboundLoad();
            }
            m_treeList.ExpandAll();
            foreach (TreeListColumn column in m_treeList.Columns)
                column.OptionsColumn.AllowEdit = column.FieldName == BomUIMgr.QtyKey || column.FieldName == BomUIMgr.TitleKey;
            m_treeList.OptionsBehavior.Editable = m_bomUIMgr.Editable && BomTreeStage != (int)PromoteStage.PreviewItems;
            if (focused != null)
                Focus(focused);
        }

        private void AddNode(ItemUIObject row, TreeListNode parent)
        {
            TreeListNode node = m_treeList.AppendNode(m_treeList.Columns.Select(c => m_bomUIMgr.GetDisplayValue(row, c.FieldName)).ToArray(), parent);
            node.Tag = row;
            if (!FirstLevelOnly || parent == null)
                foreach (ItemUIObject child in m_bomUIMgr.GetChildren(row))
                    AddNode(child, node);
        }

        /// <summary>Whether the cell may be edited: a quantity directly under the root, or the root's title, of a BOM that can be changed.</summary>
        private bool CanEdit(TreeListNode node, TreeListColumn column)
        {
            if (node == null || column == null || !m_treeList.OptionsBehavior.Editable)
                return false;
            if (column.FieldName == BomUIMgr.QtyKey)
                return node.Level == 1;
            return column.FieldName == BomUIMgr.TitleKey && node.Level == 0;
        }

        /// <summary>Shows every row's values again, as their objects have them now.</summary>
        public void Apply()
        {
            foreach (TreeListNode node in Nodes(m_treeList.Nodes))
                Show(node);
        }

        /// <summary>Shows the values of the rows of the object again.</summary>
        public void UpdateObject(ItemUIObject obj)
        {
            foreach (TreeListNode node in Nodes(m_treeList.Nodes).Where(n => n.Tag == obj))
                Show(node);
        }

        private void Show(TreeListNode node)
        {
            foreach (TreeListColumn column in m_treeList.Columns)
                node.SetValue(column, m_bomUIMgr.GetDisplayValue((ItemUIObject)node.Tag, column.FieldName));
        }

        private static IEnumerable<TreeListNode> Nodes(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                yield return node;
                foreach (TreeListNode child in Nodes(node.Nodes))
                    yield return child;
            }
        }

        /// <summary>The object of the focused row; null when there is none.</summary>
        public ItemUIObject FocusedObject
        {
            get { return m_treeList.FocusedNode != null ? m_treeList.FocusedNode.Tag as ItemUIObject : null; }
        }

        /// <summary>Focuses the first row of the object's item.</summary>
        public void Focus(ItemUIObject obj)
        {
            TreeListNode node = Nodes(m_treeList.Nodes).FirstOrDefault(n => ((ItemUIObject)n.Tag).ItemRevision.ItemRevision.MasterID == obj.ItemRevision.ItemRevision.MasterID);
            if (node != null)
                m_treeList.FocusedNode = node;
        }

        /// <summary>The objects of the selected rows.</summary>
        public List<ItemUIObject> SelectedObjects
        {
            get { return m_treeList.Selection.Select(n => n.Tag).OfType<ItemUIObject>().ToList(); }
        }

        /// <summary>Copies the selected rows to the clipboard, a line each, their cells separated by tabs.</summary>
        public void Copy()
        {
            List<TreeListColumn> columns = m_treeList.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            string text = string.Join(Environment.NewLine, m_treeList.Selection.Select(n => string.Join("\t", columns.Select(c => Convert.ToString(n.GetValue(c))))));
            if (text.Length > 0)
                Clipboard.SetText(text);
        }

        /// <summary>Every row, each before the rows under it, with its level and the columns shown.</summary>
        public DataTable GetExportTable()
        {
            List<TreeListColumn> columns = m_treeList.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            var table = new DataTable();
            table.Columns.Add(Resource.IDS_BOM_LEVEL_COLUMN_HEADER);
            foreach (TreeListColumn column in columns)
                table.Columns.Add(column.Caption);
            foreach (TreeListNode node in Nodes(m_treeList.Nodes))
            {
                var values = new List<object> { node.Level };
                values.AddRange(columns.Select(c => Convert.ToString(node.GetValue(c), CultureInfo.CurrentCulture)));
                table.Rows.Add(values.ToArray());
            }
            return table;
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            if (EnableExplorerObjectMenus)
                ShowRowMenu(m_treeList, e);
        }

        /// <summary>A right click selects the row of the tree under the mouse and opens the rows' context menu.</summary>
        internal static void ShowRowMenu(TreeList treeList, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            TreeListNode node = treeList.CalcHitInfo(e.Location).Node;
            if (node == null)
                return;
            treeList.FocusedNode = node;
            treeList.Focus();
            CommonApp.Instance.ContextManager.ShowContextMenu(typeof(ItemUIObject), treeList, e.Location);
        }
    }
}
