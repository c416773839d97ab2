using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Shows rows of a BOM as a list in a grid, in the columns its customizer keeps. The rows can
    /// be edited only where the wizard reviews them; a cell edited is reported by
    /// CellValueChanged. A right click opens the rows' context menu.
    /// </summary>
    public class BomGridDriver
    {
        public delegate void CellValueChangedHandler(BomGridDriver sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e);

        private const string ObjectColumn = "Object";

        private readonly GridControl m_gridControl;
        private readonly GridView m_view;
        private readonly BomUIMgr m_bomUIMgr;
        private readonly BomGridCustomizer m_customizer;

        public BomGridDriver(GridControl gridControl, BomUIMgr bomUIMgr, string contextName)
        {
            m_gridControl = gridControl;
            m_view = (GridView)gridControl.MainView;
            m_bomUIMgr = bomUIMgr;
            EnableExplorerObjectMenus = true;
            BomGridStage = -1;
            m_customizer = new BomGridCustomizer(gridControl, contextName);
            m_customizer.DefaultColumns.AddRange(new[] { BomUIMgr.NumberKey, "Revision", BomUIMgr.TitleKey, "State", BomUIMgr.QtyKey, "Units" });
            m_customizer.Apply();
            m_view.CellValueChanged += (sender, e) =>
            {
                if (CellValueChanged != null)
                    CellValueChanged(this, e);
            };
            m_view.MouseDown += OnMouseDown;
        }

        public event CellValueChangedHandler CellValueChanged;

        /// <summary>Whether a right click on a row opens the rows' context menu.</summary>
        public bool EnableExplorerObjectMenus { get; set; }

        /// <summary>The step of the wizard the list is shown in (a PromoteStage); -1 outside a wizard. Only items reviewed can be edited.</summary>
        public int BomGridStage { get; set; }

        /// <summary>Shows the rows given, keeping the focused row's item selected.</summary>
        public void SetRows(List<ItemUIObject> rows)
        {
            List<long> selected = SelectedObjects.Select(r => r.ItemRevision.ItemRevision.MasterID).ToList();
            var table = new DataTable();
            table.Columns.Add(ObjectColumn, typeof(object));
            foreach (GridColumn column in m_view.Columns)
                table.Columns.Add(column.FieldName, typeof(object));
            foreach (ItemUIObject row in rows)
            {
                DataRow dataRow = table.NewRow();
                dataRow[ObjectColumn] = row;
                foreach (GridColumn column in m_view.Columns)
                    dataRow[column.FieldName] = m_bomUIMgr.GetDisplayValue(row, column.FieldName) ?? DBNull.Value;
                table.Rows.Add(dataRow);
            }
            m_gridControl.DataSource = table;
            m_view.OptionsBehavior.Editable = m_bomUIMgr.Editable && BomGridStage == (int)PromoteStage.ReviewItems;
            m_view.ClearSelection();
            for (int row = 0; m_view.IsValidRowHandle(row); row++)
                if (selected.Contains(((ItemUIObject)GetRowExplorerObject(row)).ItemRevision.ItemRevision.MasterID))
                    m_view.SelectRow(row);
        }

        /// <summary>The object of the row; null for a handle that is not a row.</summary>
        public IExplorerObject GetRowExplorerObject(int rowHandle)
        {
            var row = m_view.GetRow(rowHandle) as DataRowView;
            return row != null ? row[ObjectColumn] as IExplorerObject : null;
        }

        /// <summary>The objects of the selected rows.</summary>
        public List<ItemUIObject> SelectedObjects
        {
            get { return m_view.GetSelectedRows().Select(GetRowExplorerObject).OfType<ItemUIObject>().ToList(); }
        }

        /// <summary>Copies the selected rows to the clipboard, a line each, their cells separated by tabs.</summary>
        public void Copy()
        {
            List<GridColumn> columns = m_view.VisibleColumns;
            string text = string.Join(Environment.NewLine, m_view.GetSelectedRows()
                .Select(r => string.Join("\t", columns.Select(c => Convert.ToString(((DataRowView)m_view.GetRow(r))[c.FieldName])))));
            if (text.Length > 0)
                Clipboard.SetText(text);
        }

        /// <summary>The rows shown, with the columns shown.</summary>
        public DataTable GetExportTable()
        {
            List<GridColumn> columns = m_view.VisibleColumns;
            var table = new DataTable();
            foreach (GridColumn column in columns)
                table.Columns.Add(column.Caption);
            for (int row = 0; m_view.IsValidRowHandle(row); row++)
                table.Rows.Add(columns.Select(c => (object)Convert.ToString(((DataRowView)m_view.GetRow(row))[c.FieldName], CultureInfo.CurrentCulture)).ToArray());
            return table;
        }

        /// <summary>A right click selects the row under the mouse, if it is not selected, and opens the rows' context menu.</summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right || !EnableExplorerObjectMenus)
                return;
            GridHitInfo hit = m_view.CalcHitInfo(e.Location);
            if (!hit.InRow)
                return;
            if (!m_view.GetSelectedRows().Contains(hit.RowHandle))
            {
                m_view.ClearSelection();
                m_view.SelectRow(hit.RowHandle);
            }
            m_gridControl.Controls[0].Focus();
            CommonApp.Instance.ContextManager.ShowContextMenu(typeof(ItemUIObject), m_gridControl, e.Location);
        }
    }
}
