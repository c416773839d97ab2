// Stand-in for the DevExpress grid (XtraGrid) the parts use, built on the standard WinForms
// DataGridView: a GridControl shows its data source's rows through its main view, a GridView whose
// columns show the rows' properties by field name.
using System;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl
    {
        private readonly DataGridView m_grid = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
            AutoGenerateColumns = false, RowHeadersVisible = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect,
            BackgroundColor = System.Drawing.SystemColors.Window
        };
        private BaseView m_mainView;

        public GridControl()
        {
            Controls.Add(m_grid);
            MainView = new GridView(this);
        }

        internal DataGridView Grid
        {
            get { return m_grid; }
        }

        /// <summary>The view that shows the rows.</summary>
        public BaseView MainView
        {
            get { return m_mainView; }
            set
            {
                m_mainView = value;
                if (value != null)
                    value.GridControl = this;
            }
        }

        /// <summary>The rows: a list of objects whose properties the columns show.</summary>
        public object DataSource
        {
            get { return m_grid.DataSource; }
            set { m_grid.DataSource = value; }
        }

        /// <summary>Shows the data source's rows again after they changed.</summary>
        public void RefreshDataSource()
        {
            object source = m_grid.DataSource;
            m_grid.DataSource = null;
            m_grid.DataSource = source;
        }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView
    {
        public GridControl GridControl { get; internal set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public partial class GridView : BaseView
    {
        private readonly GridColumnCollection m_columns;

        public GridView(GridControl grid)
        {
            GridControl = grid;
            m_columns = new GridColumnCollection(this);
            grid.Grid.SelectionChanged += (sender, e) =>
            {
                if (SelectionChanged != null)
                    SelectionChanged(this, EventArgs.Empty);
            };
            grid.Grid.CellDoubleClick += (sender, e) =>
            {
                if (e.RowIndex >= 0 && DoubleClick != null)
                    DoubleClick(this, EventArgs.Empty);
            };
            grid.Grid.MouseDown += (sender, e) =>
            {
                if (MouseDown != null)
                    MouseDown(this, e);
            };
            HookEditing(grid);
        }

        partial void HookEditing(GridControl grid);

        public event MouseEventHandler MouseDown;

        /// <summary>What is at a point of the grid: the row, if any.</summary>
        public GridHitInfo CalcHitInfo(System.Drawing.Point point)
        {
            DataGridView.HitTestInfo hit = Grid.HitTest(point.X, point.Y);
            return new GridHitInfo(hit.Type == DataGridViewHitTestType.Cell ? hit.RowIndex : -1);
        }

        public GridColumnCollection Columns
        {
            get { return m_columns; }
        }

        public event EventHandler SelectionChanged;
        public event EventHandler DoubleClick;

        internal DataGridView Grid
        {
            get { return GridControl.Grid; }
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
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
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
    public partial class GridColumn
    {
        internal readonly DataGridViewTextBoxColumn Column = new DataGridViewTextBoxColumn { SortMode = DataGridViewColumnSortMode.Automatic };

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
    }

    public partial class GridColumnCollection
    {
        private readonly GridView m_view;

        internal GridColumnCollection(GridView view)
        {
            m_view = view;
        }

        /// <summary>Adds a column that shows the field and is shown after the others.</summary>
        public GridColumn AddVisible(string fieldName, string caption)
        {
            var column = new GridColumn { FieldName = fieldName, Caption = caption };
            column.Column.Tag = column;
            m_view.Grid.Columns.Add(column.Column);
            return column;
        }

        public void Clear()
        {
            m_view.Grid.Columns.Clear();
        }
    }
}
