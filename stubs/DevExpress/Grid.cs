// Stand-in for the DevExpress grid (XtraGrid) the parts use, built on the standard WinForms
// DataGridView: a GridControl shows its data source's rows through its main view, a GridView whose
// columns show the rows' properties by field name (made from the rows' properties when the view
// has none of its own).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    /// <summary>The navigator under a grid (not shown here).</summary>
    public class ControlNavigator
    {
        public string Name { get; set; }
    }

    public class ViewRepositoryCollection
    {
        private readonly List<BaseView> m_views = new List<BaseView>();

        public void AddRange(BaseView[] views)
        {
            m_views.AddRange(views);
        }
    }

    /// <summary>
    /// The DataGridView under a grid, whose rows the mouse selects as in the grid it stands in for:
    /// Ctrl+click adds or removes the row, Shift+click extends the selection, and a right click on a
    /// selected row keeps the selection (once the MouseDown handlers have run, Mono's DataGridView makes
    /// the clicked row the only selection, on a right click too, and then toggles it for Ctrl).
    /// </summary>
    internal class SelectingGrid : DataGridView
    {
        protected override void OnMouseDown(MouseEventArgs e)
        {
            HitTestInfo hit = HitTest(e.X, e.Y);
            List<int> rows = SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).ToList();
            bool control = e.Button == MouseButtons.Left && (ModifierKeys & Keys.Control) != 0;
            bool keep = control || (e.Button == MouseButtons.Right && rows.Contains(hit.RowIndex));
            base.OnMouseDown(e);
            if (hit.Type != DataGridViewHitTestType.Cell || !keep)
                return;
            if (control && !rows.Remove(hit.RowIndex))
                rows.Add(hit.RowIndex);
            ClearSelection();
            foreach (int row in rows)
                Rows[row].Selected = true;
        }
    }

    public class GridControl : UserControl, ISupportInitialize
    {
        private readonly DataGridView m_grid = new SelectingGrid
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AutoGenerateColumns = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            BackgroundColor = System.Drawing.SystemColors.Window
        };
        private BaseView m_mainView;

        public GridControl()
        {
            Controls.Add(m_grid);
            EmbeddedNavigator = new ControlNavigator();
            RepositoryItems = new RepositoryItemCollection();
            ViewCollection = new ViewRepositoryCollection();
            MainView = new GridView(this);
        }

        internal DataGridView Grid
        {
            get { return m_grid; }
        }

        public ControlNavigator EmbeddedNavigator { get; private set; }
        public RepositoryItemCollection RepositoryItems { get; private set; }
        public ViewRepositoryCollection ViewCollection { get; private set; }

        /// <summary>The view that shows the rows.</summary>
        public BaseView MainView
        {
            get { return m_mainView; }
            set
            {
                m_mainView = value;
                if (value != null && value.GridControl != this)
                    value.GridControl = this;
            }
        }

        /// <summary>The rows: a list of objects whose properties the columns show.</summary>
        public object DataSource
        {
            get { return m_grid.DataSource; }
            set
            {
                var view = m_mainView as GridView;
                if (view != null && view.Columns.Count == 0 && value != null)
                    view.Columns.Populate(value);
                m_grid.DataSource = value;
            }
        }

        /// <summary>Shows the data source's rows again after they changed.</summary>
        public void RefreshDataSource()
        {
            object source = m_grid.DataSource;
            m_grid.DataSource = null;
            m_grid.DataSource = source;
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public enum ShowButtonModeEnum
    {
        Default,
        ShowAlways
    }

    public abstract class BaseView : ISupportInitialize
    {
        private GridControl m_gridControl;

        public string Name { get; set; }

        public GridControl GridControl
        {
            get { return m_gridControl; }
            set
            {
                m_gridControl = value;
                if (value == null)
                    return;
                if (value.MainView != this)
                    value.MainView = this;
                OnGridControlSet();
            }
        }

        protected virtual void OnGridControlSet()
        {
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle
    {
        CellFocus,
        RowFocus
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; }
        public bool AllowGroup { get; set; }
    }

    public class GridOptionsNavigation
    {
        public bool UseTabKey { get; set; }
    }

    public class GridOptionsView
    {
        public bool RowAutoHeight { get; set; }
        public bool ShowGroupPanel { get; set; }
    }

    public partial class GridView : BaseView
    {
        private readonly GridColumnCollection m_columns;

        public GridView()
        {
            m_columns = new GridColumnCollection(this);
            OptionsCustomization = new GridOptionsCustomization();
            OptionsNavigation = new GridOptionsNavigation();
            OptionsView = new GridOptionsView();
        }

        public GridView(GridControl grid)
            : this()
        {
            GridControl = grid;
        }

        /// <summary>Hooks the view's events to its grid's.</summary>
        protected override void OnGridControlSet()
        {
            Grid.SelectionChanged += (sender, e) =>
            {
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            };
            Grid.CellDoubleClick += (sender, e) =>
            {
                if (e.RowIndex >= 0 && DoubleClick != null)
                    DoubleClick(this, EventArgs.Empty);
            };
            Grid.MouseDown += (sender, e) =>
            {
                if (MouseDown != null)
                    MouseDown(this, e);
            };
            HookEditing(GridControl);
        }

        partial void HookEditing(GridControl grid);

        public GridColumnCollection Columns
        {
            get { return m_columns; }
        }

        public DrawFocusRectStyle FocusRectStyle { get; set; }
        public ShowButtonModeEnum ShowButtonMode { get; set; }
        public GridOptionsCustomization OptionsCustomization { get; private set; }
        public GridOptionsNavigation OptionsNavigation { get; private set; }
        public GridOptionsView OptionsView { get; private set; }

        public event EventHandler SelectionChanged;
        public event EventHandler DoubleClick;
        public event MouseEventHandler MouseDown;

        internal DataGridView Grid
        {
            get { return GridControl.Grid; }
        }

        /// <summary>What is at a point of the grid: the row, if any.</summary>
        public GridHitInfo CalcHitInfo(System.Drawing.Point point)
        {
            DataGridView.HitTestInfo hit = Grid.HitTest(point.X, point.Y);
            return new GridHitInfo(hit.Type == DataGridViewHitTestType.Cell ? hit.RowIndex : -1);
        }

        /// <summary>The handles (row indexes) of the selected rows, top first.</summary>
        public int[] GetSelectedRows()
        {
            return Grid.SelectedRows.Cast<DataGridViewRow>().Select(r => r.Index).OrderBy(i => i).ToArray();
        }

        /// <summary>The data source's object of the row; null for a handle that is not a row.</summary>
        public object GetRow(int rowHandle)
        {
            return IsValidRowHandle(rowHandle) ? Grid.Rows[rowHandle].DataBoundItem : null;
        }

        public bool IsValidRowHandle(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < Grid.Rows.Count;
        }

        public void ClearSelection()
        {
            Grid.ClearSelection();
        }

        /// <summary>Selects the row and makes it the focused row.</summary>
        public void SelectRow(int rowHandle)
        {
            if (!IsValidRowHandle(rowHandle))
                return;
            Grid.CurrentCell = Grid.Rows[rowHandle].Cells.Cast<DataGridViewCell>().FirstOrDefault(c => c.Visible);
            Grid.Rows[rowHandle].Selected = true;
        }

        /// <summary>Shows the rows in the data source's order again.</summary>
        public void ClearSorting()
        {
            foreach (DataGridViewColumn column in Grid.Columns)
                column.HeaderCell.SortGlyphDirection = SortOrder.None;
        }
    }

    public class GridHitInfo
    {
        internal GridHitInfo(int rowHandle)
        {
            RowHandle = rowHandle;
        }

        public int RowHandle { get; private set; }

        public bool InRow
        {
            get { return RowHandle >= 0; }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    using DevExpress.Data;

    public partial class GridColumn
    {
        internal readonly DataGridViewTextBoxColumn Column = new DataGridViewTextBoxColumn { SortMode = DataGridViewColumnSortMode.Automatic };
        private ColumnSortOrder m_sortOrder;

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

        /// <summary>The column's place among the shown columns; -1 hides it.</summary>
        public int VisibleIndex
        {
            get { return Column.Visible ? Column.DisplayIndex : -1; }
            set
            {
                Column.Visible = value >= 0;
                if (value >= 0 && Column.DataGridView != null)
                    Column.DisplayIndex = Math.Min(value, Column.DataGridView.Columns.Count - 1);
            }
        }

        /// <summary>The editor of the column's cells; a memo editor wraps their text.</summary>
        public RepositoryItem ColumnEdit
        {
            get { return null; }
            set
            {
                if (value is RepositoryItemMemoEdit)
                    Column.DefaultCellStyle.WrapMode = DataGridViewTriState.True;
            }
        }

        /// <summary>Sorts the grid's rows by the column.</summary>
        public ColumnSortOrder SortOrder
        {
            get { return m_sortOrder; }
            set
            {
                m_sortOrder = value;
                if (value != ColumnSortOrder.None && Column.DataGridView != null && Column.DataGridView.DataSource is IBindingList)
                    Column.DataGridView.Sort(Column, value == ColumnSortOrder.Descending ? ListSortDirection.Descending : ListSortDirection.Ascending);
            }
        }
    }

    public partial class GridColumnCollection
    {
        private readonly GridView m_view;

        internal GridColumnCollection(GridView view)
        {
            m_view = view;
        }

        private DataGridViewColumnCollection Columns
        {
            get { return m_view.Grid.Columns; }
        }

        /// <summary>Adds a column that shows the field and is shown after the others.</summary>
        public GridColumn AddVisible(string fieldName, string caption)
        {
            var column = new GridColumn { FieldName = fieldName, Caption = caption };
            column.Column.Tag = column;
            Columns.Add(column.Column);
            return column;
        }

        public void Clear()
        {
            Columns.Clear();
        }

        /// <summary>A column per public property of the list's items, in the properties' order.</summary>
        internal void Populate(object dataSource)
        {
            var list = dataSource as IList;
            Type itemType = list != null && list.Count > 0 ? list[0].GetType()
                : dataSource.GetType().IsGenericType ? dataSource.GetType().GetGenericArguments()[0] : null;
            if (itemType == null)
                return;
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(itemType).Cast<PropertyDescriptor>().Where(p => p.IsBrowsable))
                AddVisible(property.Name, property.DisplayName);
        }
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder
    {
        None,
        Ascending,
        Descending
    }
}

namespace DevExpress.Utils
{
    /// <summary>The mouse arguments of a grid's event; a handler marks it handled to keep the grid from acting on it.</summary>
    public class DXMouseEventArgs : MouseEventArgs
    {
        private DXMouseEventArgs(MouseEventArgs e)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
        }

        public bool Handled { get; set; }

        public static DXMouseEventArgs GetMouseArgs(MouseEventArgs e)
        {
            return e as DXMouseEventArgs ?? new DXMouseEventArgs(e);
        }
    }
}

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>A multi-line text editor.</summary>
    public class RepositoryItemMemoEdit : RepositoryItem
    {
    }

    /// <summary>The editors a grid keeps for its columns.</summary>
    public class RepositoryItemCollection
    {
        private readonly List<RepositoryItem> m_items = new List<RepositoryItem>();

        public void Add(RepositoryItem item)
        {
            m_items.Add(item);
        }
    }
}
