// Stand-in for the DevExpress tree list (XtraTreeList) the parts use, built on the standard
// WinForms DataGridView: each row is a node whose ancestors are expanded, the first visible column
// shows the node's level by its indent and a sign to expand or collapse it (a click on the sign,
// or the Left and Right keys); the columns show the nodes' values and, where they may be edited,
// raise CellValueChanged once an edit is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList
{
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(TreeListColumn column, TreeListNode node, object value)
        {
            Column = column;
            Node = node;
            Value = value;
        }

        public TreeListColumn Column { get; private set; }
        public TreeListNode Node { get; private set; }
        public object Value { get; private set; }
    }

    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);

    public class FocusedNodeChangedEventArgs : EventArgs
    {
        public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node)
        {
            OldNode = oldNode;
            Node = node;
        }

        public TreeListNode OldNode { get; private set; }
        public TreeListNode Node { get; private set; }
    }

    public class TreeListOptionsBehavior
    {
        internal event EventHandler Changed;
        private bool m_editable = true;

        /// <summary>Whether cells of columns that allow it may be edited.</summary>
        public bool Editable
        {
            get { return m_editable; }
            set
            {
                m_editable = value;
                if (Changed != null)
                    Changed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>What is at a point of the tree list: the node, if any.</summary>
    public class TreeListHitInfo
    {
        internal TreeListHitInfo(TreeListNode node)
        {
            Node = node;
        }

        public TreeListNode Node { get; private set; }
    }

    public class TreeList : UserControl
    {
        private const int IndentWidth = 16;

        private readonly DataGridView m_grid = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, AutoGenerateColumns = false,
            RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2,
            BackgroundColor = SystemColors.Window
        };
        private readonly List<TreeListNode> m_visibleNodes = new List<TreeListNode>();
        private TreeListNode m_focusedNode;
        private int m_loadCount;
        private bool m_filling;

        public TreeList()
        {
            Columns = new TreeListColumnCollection(this);
            Nodes = new TreeListNodes(this, null);
            OptionsBehavior = new TreeListOptionsBehavior();
            OptionsBehavior.Changed += (sender, e) => UpdateReadOnly();
            m_grid.CellValueChanged += OnGridCellValueChanged;
            m_grid.CellBeginEdit += (sender, e) =>
            {
                var args = new System.ComponentModel.CancelEventArgs();
                if (ShowingEditor != null)
                    ShowingEditor(this, args);
                e.Cancel = args.Cancel;
            };
            m_grid.CurrentCellChanged += (sender, e) => OnCurrentRowChanged();
            m_grid.SelectionChanged += (sender, e) =>
            {
                if (!m_filling && SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            };
            m_grid.CellMouseClick += OnGridCellMouseClick;
            m_grid.KeyDown += OnGridKeyDown;
            m_grid.MouseDown += (sender, e) => OnMouseDown(e);
            m_grid.MouseUp += (sender, e) => OnMouseUp(e);
            m_grid.DoubleClick += (sender, e) => OnDoubleClick(e);
            Controls.Add(m_grid);
        }

        public TreeListColumnCollection Columns { get; private set; }

        /// <summary>The nodes of the first level.</summary>
        public TreeListNodes Nodes { get; private set; }

        public TreeListOptionsBehavior OptionsBehavior { get; private set; }

        public event CellValueChangedEventHandler CellValueChanged;
        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event EventHandler SelectionChanged;

        /// <summary>Raised before the focused cell is edited; cancelling it keeps the cell as it is.</summary>
        public event System.ComponentModel.CancelEventHandler ShowingEditor;

        /// <summary>The column of the current cell; null when there is none.</summary>
        public TreeListColumn FocusedColumn
        {
            get { return m_grid.CurrentCell != null ? (TreeListColumn)m_grid.Columns[m_grid.CurrentCell.ColumnIndex].Tag : null; }
        }

        /// <summary>The node of the current row; null when there is none.</summary>
        public TreeListNode FocusedNode
        {
            get { return m_focusedNode; }
            set
            {
                if (value == null)
                    return;
                for (TreeListNode parent = value.ParentNode; parent != null; parent = parent.ParentNode)
                    parent.ExpandedInternal = true;
                Refill();
                int row = m_visibleNodes.IndexOf(value);
                if (row < 0)
                    return;
                m_grid.ClearSelection();
                m_grid.CurrentCell = m_grid.Rows[row].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                m_grid.Rows[row].Selected = true;
                OnCurrentRowChanged();
            }
        }

        /// <summary>The nodes of the selected rows, top first.</summary>
        public List<TreeListNode> Selection
        {
            get { return m_grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => m_visibleNodes[r.Index]).ToList(); }
        }

        /// <summary>Adds a node under the parent (the first level for null); nodeData holds its values in the columns' order.</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            TreeListNodes owner = parentNode != null ? parentNode.Nodes : Nodes;
            var node = new TreeListNode(this, parentNode, (object[])nodeData ?? new object[0]);
            owner.AddInternal(node);
            Refill();
            return node;
        }

        public void ClearNodes()
        {
            Nodes.ClearInternal();
            Refill();
        }

        /// <summary>Nodes added until EndUnboundLoad are shown at once then.</summary>
        public void BeginUnboundLoad()
        {
            m_loadCount++;
        }

        public void EndUnboundLoad()
        {
            m_loadCount = Math.Max(0, m_loadCount - 1);
            Refill();
        }

        public void ExpandAll()
        {
            foreach (TreeListNode node in AllNodes(Nodes))
                node.ExpandedInternal = true;
            Refill();
        }

        /// <summary>The node of the row shown at the index (0 the first); null past the last.</summary>
        public TreeListNode GetNodeByVisibleIndex(int visibleIndex)
        {
            return visibleIndex >= 0 && visibleIndex < m_visibleNodes.Count ? m_visibleNodes[visibleIndex] : null;
        }

        public TreeListHitInfo CalcHitInfo(Point point)
        {
            DataGridView.HitTestInfo hit = m_grid.HitTest(point.X, point.Y);
            return new TreeListHitInfo(hit.Type == DataGridViewHitTestType.Cell ? GetNodeByVisibleIndex(hit.RowIndex) : null);
        }

        /// <summary>Gives the rows the focus.</summary>
        public new bool Focus()
        {
            return m_grid.Focus();
        }

        /// <summary>Ends the edit of the current cell, keeping its value.</summary>
        public void PostEditor()
        {
            m_grid.EndEdit();
        }

        internal DataGridView Grid
        {
            get { return m_grid; }
        }

        private static IEnumerable<TreeListNode> AllNodes(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                yield return node;
                foreach (TreeListNode child in AllNodes(node.Nodes))
                    yield return child;
            }
        }

        internal void AddColumn(TreeListColumn column)
        {
            m_grid.Columns.Add(column.Column);
            UpdateReadOnly();
        }

        internal void RemoveColumns()
        {
            m_grid.Columns.Clear();
        }

        internal void UpdateReadOnly()
        {
            TreeListColumn first = Columns.VisibleColumns.FirstOrDefault();
            foreach (TreeListColumn column in Columns)
                column.Column.ReadOnly = !OptionsBehavior.Editable || !column.OptionsColumn.AllowEdit || column == first;
        }

        /// <summary>Shows the nodes whose ancestors are expanded, one a row, keeping the focused node.</summary>
        internal void Refill()
        {
            if (m_loadCount > 0)
                return;
            TreeListNode focused = m_focusedNode;
            m_filling = true;
            try
            {
                m_visibleNodes.Clear();
                AddVisible(Nodes);
                m_grid.Rows.Clear();
                foreach (TreeListNode node in m_visibleNodes)
                {
                    int row = m_grid.Rows.Add();
                    FillRow(node, m_grid.Rows[row]);
                }
                int index = focused != null ? m_visibleNodes.IndexOf(focused) : -1;
                if (index < 0 && m_visibleNodes.Count > 0)
                    index = 0;
                m_grid.ClearSelection();
                if (index >= 0)
                {
                    m_grid.CurrentCell = m_grid.Rows[index].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
                    m_grid.Rows[index].Selected = true;
                }
            }
            finally
            {
                m_filling = false;
            }
            OnCurrentRowChanged();
        }

        private void AddVisible(TreeListNodes nodes)
        {
            foreach (TreeListNode node in nodes)
            {
                m_visibleNodes.Add(node);
                if (node.Expanded)
                    AddVisible(node.Nodes);
            }
        }

        /// <summary>Shows the node's values again.</summary>
        internal void RefreshNode(TreeListNode node)
        {
            int row = m_visibleNodes.IndexOf(node);
            if (row < 0)
                return;
            bool filling = m_filling;
            m_filling = true;
            try
            {
                FillRow(node, m_grid.Rows[row]);
            }
            finally
            {
                m_filling = filling;
            }
        }

        private void FillRow(TreeListNode node, DataGridViewRow row)
        {
            TreeListColumn first = Columns.VisibleColumns.FirstOrDefault();
            foreach (TreeListColumn column in Columns)
            {
                object value = node.GetValue(column);
                if (column == first)
                    value = new string(' ', node.Level * 4) + (node.HasChildren ? (node.Expanded ? "- " : "+ ") : "   ") + Convert.ToString(value);
                row.Cells[column.Column.Index].Value = value;
            }
        }

        private void OnGridCellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (m_filling || e.RowIndex < 0 || e.RowIndex >= m_visibleNodes.Count)
                return;
            TreeListNode node = m_visibleNodes[e.RowIndex];
            var column = (TreeListColumn)m_grid.Columns[e.ColumnIndex].Tag;
            object value = m_grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value;
            node.SetValueInternal(column, value);
            if (CellValueChanged != null)
                CellValueChanged(this, new CellValueChangedEventArgs(column, node, value));
        }

        private void OnCurrentRowChanged()
        {
            if (m_filling)
                return;
            TreeListNode node = m_grid.CurrentCell != null && m_grid.CurrentCell.RowIndex < m_visibleNodes.Count ? m_visibleNodes[m_grid.CurrentCell.RowIndex] : null;
            if (node == m_focusedNode)
                return;
            TreeListNode old = m_focusedNode;
            m_focusedNode = node;
            if (FocusedNodeChanged != null)
                FocusedNodeChanged(this, new FocusedNodeChangedEventArgs(old, node));
        }

        private void OnGridCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            TreeListColumn first = Columns.VisibleColumns.FirstOrDefault();
            if (e.RowIndex < 0 || e.Button != MouseButtons.Left || first == null || e.ColumnIndex != first.Column.Index)
                return;
            TreeListNode node = m_visibleNodes[e.RowIndex];
            // the sign sits after the node's indent
            if (node.HasChildren && e.X < (node.Level + 2) * IndentWidth)
                node.Expanded = !node.Expanded;
        }

        private void OnGridKeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
            if (e.Handled || m_focusedNode == null || m_grid.IsCurrentCellInEditMode)
                return;
            if (e.KeyCode == Keys.Right && m_focusedNode.HasChildren && !m_focusedNode.Expanded)
                m_focusedNode.Expanded = true;
            else if (e.KeyCode == Keys.Left && m_focusedNode.Expanded)
                m_focusedNode.Expanded = false;
            else
                return;
            e.Handled = true;
        }
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>A row of a tree list: its values, its child nodes and the object it stands for (Tag).</summary>
    public class TreeListNode
    {
        private readonly Dictionary<TreeListColumn, object> m_values = new Dictionary<TreeListColumn, object>();
        private bool m_expanded;

        internal TreeListNode(TreeList treeList, TreeListNode parent, object[] values)
        {
            TreeList = treeList;
            ParentNode = parent;
            Nodes = new TreeListNodes(treeList, this);
            for (int i = 0; i < values.Length && i < treeList.Columns.Count; i++)
                m_values[treeList.Columns[i]] = values[i];
        }

        public TreeList TreeList { get; private set; }
        public TreeListNode ParentNode { get; private set; }
        public TreeListNodes Nodes { get; private set; }
        public object Tag { get; set; }

        /// <summary>The node's depth: 0 for the first level.</summary>
        public int Level
        {
            get { return ParentNode == null ? 0 : ParentNode.Level + 1; }
        }

        public bool HasChildren
        {
            get { return Nodes.Count > 0; }
        }

        public bool Expanded
        {
            get { return m_expanded; }
            set
            {
                m_expanded = value;
                TreeList.Refill();
            }
        }

        internal bool ExpandedInternal
        {
            set { m_expanded = value; }
        }

        /// <summary>The value of a column, given as the column, its field name or its index.</summary>
        public object GetValue(object columnId)
        {
            TreeListColumn column = TreeList.Columns.Find(columnId);
            object value;
            return column != null && m_values.TryGetValue(column, out value) ? value : null;
        }

        /// <summary>Sets the value of a column, given as the column, its field name or its index, and shows it.</summary>
        public void SetValue(object columnId, object value)
        {
            TreeListColumn column = TreeList.Columns.Find(columnId);
            if (column == null)
                return;
            m_values[column] = value;
            TreeList.RefreshNode(this);
        }

        internal void SetValueInternal(TreeListColumn column, object value)
        {
            m_values[column] = value;
        }
    }

    public class TreeListNodes : IEnumerable<TreeListNode>
    {
        private readonly List<TreeListNode> m_nodes = new List<TreeListNode>();

        internal TreeListNodes(TreeList treeList, TreeListNode parent)
        {
            TreeList = treeList;
            ParentNode = parent;
        }

        public TreeList TreeList { get; private set; }
        public TreeListNode ParentNode { get; private set; }

        public int Count
        {
            get { return m_nodes.Count; }
        }

        public TreeListNode this[int index]
        {
            get { return m_nodes[index]; }
        }

        internal void AddInternal(TreeListNode node)
        {
            m_nodes.Add(node);
        }

        internal void ClearInternal()
        {
            m_nodes.Clear();
        }

        public IEnumerator<TreeListNode> GetEnumerator()
        {
            return m_nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        internal event EventHandler Changed;
        private bool m_allowEdit = true;

        public bool AllowEdit
        {
            get { return m_allowEdit; }
            set
            {
                m_allowEdit = value;
                if (Changed != null)
                    Changed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>A column of a tree list: it shows the nodes' values of its field.</summary>
    public class TreeListColumn
    {
        internal readonly DataGridViewTextBoxColumn Column = new DataGridViewTextBoxColumn { SortMode = DataGridViewColumnSortMode.NotSortable };
        private TreeList m_treeList;

        public TreeListColumn()
        {
            Column.Tag = this;
            OptionsColumn = new TreeListOptionsColumn();
            OptionsColumn.Changed += (sender, e) =>
            {
                if (m_treeList != null)
                    m_treeList.UpdateReadOnly();
            };
        }

        public string FieldName
        {
            get { return Column.DataPropertyName; }
            set { Column.DataPropertyName = value; Column.Name = value; }
        }

        public string Caption
        {
            get { return Column.HeaderText; }
            set { Column.HeaderText = value; }
        }

        public int Width
        {
            get { return Column.Width; }
            set { Column.Width = value; }
        }

        public bool Visible
        {
            get { return Column.Visible; }
            set { Column.Visible = value; }
        }

        /// <summary>The column's place among the visible ones; -1 when it is hidden.</summary>
        public int VisibleIndex
        {
            get { return Visible && m_treeList != null ? m_treeList.Columns.VisibleColumns.IndexOf(this) : -1; }
            set
            {
                Visible = value >= 0;
                if (value >= 0 && m_treeList != null)
                    Column.DisplayIndex = Math.Min(value, m_treeList.Grid.Columns.Count - 1);
            }
        }

        public TreeListOptionsColumn OptionsColumn { get; private set; }

        internal TreeList TreeList
        {
            set { m_treeList = value; }
        }
    }

    public class TreeListColumnCollection : IEnumerable<TreeListColumn>
    {
        private readonly TreeList m_treeList;
        private readonly List<TreeListColumn> m_columns = new List<TreeListColumn>();

        internal TreeListColumnCollection(TreeList treeList)
        {
            m_treeList = treeList;
        }

        public int Count
        {
            get { return m_columns.Count; }
        }

        public TreeListColumn this[int index]
        {
            get { return m_columns[index]; }
        }

        /// <summary>The column of the field; null if there is none.</summary>
        public TreeListColumn this[string fieldName]
        {
            get { return m_columns.FirstOrDefault(c => c.FieldName == fieldName); }
        }

        /// <summary>The visible columns, in the order they are shown.</summary>
        internal List<TreeListColumn> VisibleColumns
        {
            get { return m_columns.Where(c => c.Visible).OrderBy(c => c.Column.DisplayIndex).ToList(); }
        }

        /// <summary>Adds a visible column after the others.</summary>
        public TreeListColumn Add()
        {
            var column = new TreeListColumn();
            column.TreeList = m_treeList;
            m_columns.Add(column);
            m_treeList.AddColumn(column);
            return column;
        }

        public void Clear()
        {
            m_columns.Clear();
            m_treeList.RemoveColumns();
        }

        internal TreeListColumn Find(object columnId)
        {
            if (columnId is TreeListColumn)
                return m_columns.Contains((TreeListColumn)columnId) ? (TreeListColumn)columnId : null;
            if (columnId is int)
                return (int)columnId >= 0 && (int)columnId < m_columns.Count ? m_columns[(int)columnId] : null;
            return this[Convert.ToString(columnId)];
        }

        public IEnumerator<TreeListColumn> GetEnumerator()
        {
            return m_columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
