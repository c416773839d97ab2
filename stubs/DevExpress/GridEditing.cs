// Stand-in for the DevExpress grid (XtraGrid), its editing: a GridView whose OptionsBehavior
// allow it edits the cells of the columns that allow it in the DataGridView under it, and raises
// CellValueChanging while a cell is typed in and CellValueChanged once the edit is done.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object Value { get; private set; }
    }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    using DevExpress.XtraGrid.Views.Base;

    public class GridOptionsBehavior
    {
        internal event EventHandler Changed;
        private bool m_editable;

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

    public partial class GridView
    {
        private GridOptionsBehavior m_optionsBehavior;

        public event KeyEventHandler KeyDown;

        /// <summary>Raised as a cell is typed in, with the text typed so far.</summary>
        public event CellValueChangedEventHandler CellValueChanging;

        /// <summary>Raised once a cell's edit is done, with the value kept.</summary>
        public event CellValueChangedEventHandler CellValueChanged;

        partial void HookEditing(GridControl grid)
        {
            m_optionsBehavior = new GridOptionsBehavior();
            m_optionsBehavior.Changed += (sender, e) => grid.Grid.ReadOnly = !m_optionsBehavior.Editable;
            grid.Grid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;
            grid.Grid.KeyDown += (sender, e) =>
            {
                if (KeyDown != null)
                    KeyDown(this, e);
            };
            grid.Grid.CurrentCellDirtyStateChanged += (sender, e) =>
            {
                if (!grid.Grid.IsCurrentCellDirty || CellValueChanging == null)
                    return;
                DataGridViewCell cell = grid.Grid.CurrentCell;
                object value = grid.Grid.EditingControl != null ? grid.Grid.EditingControl.Text : cell.Value;
                CellValueChanging(this, new CellValueChangedEventArgs(cell.RowIndex, (GridColumn)grid.Grid.Columns[cell.ColumnIndex].Tag, value));
            };
            grid.Grid.CellValueChanged += (sender, e) =>
            {
                if (e.RowIndex < 0 || CellValueChanged == null)
                    return;
                CellValueChanged(this, new CellValueChangedEventArgs(e.RowIndex, (GridColumn)grid.Grid.Columns[e.ColumnIndex].Tag, grid.Grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value));
            };
        }

        public GridOptionsBehavior OptionsBehavior
        {
            get { return m_optionsBehavior; }
        }

        /// <summary>The column of the current cell; setting it moves the current cell there, which ends its edit.</summary>
        public GridColumn FocusedColumn
        {
            get { return Grid.CurrentCell != null ? (GridColumn)Grid.Columns[Grid.CurrentCell.ColumnIndex].Tag : null; }
            set
            {
                if (value == null || Grid.CurrentCell == null || !value.Visible)
                    return;
                Grid.CurrentCell = Grid.Rows[Grid.CurrentCell.RowIndex].Cells[value.Column.Index];
            }
        }

        /// <summary>The visible columns, in the order they are shown.</summary>
        public List<GridColumn> VisibleColumns
        {
            get { return Columns.Where(c => c.Visible).OrderBy(c => c.Column.DisplayIndex).ToList(); }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        internal event EventHandler Changed;
        private bool m_allowEdit = true;

        public bool ShowInCustomizationForm { get; set; }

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

    public partial class GridColumn
    {
        private OptionsColumn m_optionsColumn;

        public OptionsColumn OptionsColumn
        {
            get
            {
                if (m_optionsColumn == null)
                {
                    m_optionsColumn = new OptionsColumn();
                    m_optionsColumn.Changed += (sender, e) => Column.ReadOnly = !m_optionsColumn.AllowEdit;
                }
                return m_optionsColumn;
            }
        }

        public bool Visible
        {
            get { return Column.Visible; }
            set { Column.Visible = value; }
        }

        public int Width
        {
            get { return Column.Width; }
            set { Column.Width = value; }
        }
    }

    public partial class GridColumnCollection : IEnumerable<GridColumn>
    {
        /// <summary>The column of the field; null if there is none.</summary>
        public GridColumn this[string fieldName]
        {
            get { return this.FirstOrDefault(c => c.FieldName == fieldName); }
        }

        public int Count
        {
            get { return m_view.Grid.Columns.Count; }
        }

        public IEnumerator<GridColumn> GetEnumerator()
        {
            return m_view.Grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Tag).OfType<GridColumn>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
