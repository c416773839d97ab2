using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using Connectivity.Request.Foundation.Currency;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;

namespace Connectivity.Explorer.Framework.GridState
{
    using PropertyProvider = Connectivity.Common.PropertyProvider;

    /// <summary>Why a customizer applies its state: a new list of objects, or a change to the list shown.</summary>
    public enum UpdateType
    {
        NewList,
        Refresh
    }

    /// <summary>A column of a grid's state: the property it shows (its system name) and its width.</summary>
    public class GridColumnData
    {
        [XmlAttribute] public string PropertyKey;
        [XmlAttribute] public int Width;
    }

    /// <summary>
    /// Keeps the columns of a grid or tree of the shell: which properties it shows, in which order
    /// and how wide, under its context name in the application's settings folder. Apply builds the
    /// columns from the state kept, or from the default columns when none is; a change of a
    /// column's width or place is kept at once. The columns' captions come from the property
    /// provider's definitions.
    /// </summary>
    public abstract class DevExpressCustomizer : ICustomizer
    {
        protected PropertyProvider m_propertyProvider;
        private readonly string m_contextName;
        private bool m_applying;

        /// <summary>The state is kept when a column of the grid the control hosts changes its width or place.</summary>
        protected DevExpressCustomizer(Control control, string contextName)
        {
            m_contextName = contextName;
            DefaultColumns = new List<string>();
            var grid = (DataGridView)control.Controls[0];
            grid.ColumnWidthChanged += (sender, e) => Save();
            grid.ColumnDisplayIndexChanged += (sender, e) => Save();
        }

        public PropertyProvider PropertyProvider
        {
            get { return m_propertyProvider; }
        }

        /// <summary>The properties shown while no state is kept.</summary>
        public List<string> DefaultColumns { get; private set; }

        /// <summary>The file the state of the context is kept in.</summary>
        public string StateFile
        {
            get { return Path.Combine(ExplorerApp.Application.SettingsFolder, "GridState", m_contextName + ".xml"); }
        }

        /// <summary>Builds the columns from the state kept.</summary>
        public void Apply()
        {
            DoApply(UpdateType.NewList);
        }

        protected virtual void DoApply(UpdateType updateType)
        {
            if (updateType != UpdateType.NewList)
                return;
            m_applying = true;
            try
            {
                ClearColumns();
                var addedColumns = new ArrayList();
                foreach (GridColumnData colData in Load())
                    ApplyIndividualColumnData(colData, addedColumns);
            }
            finally
            {
                m_applying = false;
            }
        }

        /// <summary>Adds the column of the data once; its caption is its definition's name.</summary>
        protected virtual void ApplyIndividualColumnData(GridColumnData colData, ArrayList addedColumns)
        {
            if (addedColumns.Contains(colData.PropertyKey))
                return;
            PropertyDefinition definition = m_propertyProvider != null ? m_propertyProvider.Definitions[colData.PropertyKey] : null;
            AddColumn(colData.PropertyKey, definition != null ? definition.DisplayName : colData.PropertyKey, colData.Width);
            addedColumns.Add(colData.PropertyKey);
        }

        protected abstract void ClearColumns();
        protected abstract void AddColumn(string propertyKey, string caption, int width);

        /// <summary>The columns shown now, in their order.</summary>
        protected abstract List<GridColumnData> CurrentColumns();

        /// <summary>Keeps the columns shown now as the context's state.</summary>
        protected void Save()
        {
            if (m_applying)
                return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StateFile));
                using (var stream = File.Create(StateFile))
                    new XmlSerializer(typeof(List<GridColumnData>)).Serialize(stream, CurrentColumns());
            }
            catch (Exception)
            {
                // the state is a convenience; failing to keep it leaves the grid as it is
            }
        }

        private List<GridColumnData> Load()
        {
            try
            {
                if (File.Exists(StateFile))
                    using (var stream = File.OpenRead(StateFile))
                        return (List<GridColumnData>)new XmlSerializer(typeof(List<GridColumnData>)).Deserialize(stream);
            }
            catch (Exception)
            {
                // a damaged state gives the default columns
            }
            return DefaultColumns.Select(key => new GridColumnData { PropertyKey = key }).ToList();
        }
    }

    /// <summary>Keeps the columns of a grid's main view.</summary>
    public class GridDevExpressCustomizer : DevExpressCustomizer
    {
        private readonly GridControl m_gridControl;

        public GridDevExpressCustomizer(GridControl gridControl, string contextName)
            : base(gridControl, contextName)
        {
            m_gridControl = gridControl;
        }

        private GridView View
        {
            get { return (GridView)m_gridControl.MainView; }
        }

        protected override void ClearColumns()
        {
            View.Columns.Clear();
        }

        protected override void AddColumn(string propertyKey, string caption, int width)
        {
            GridColumn column = View.Columns.AddVisible(propertyKey, caption);
            if (width > 0)
                column.Width = width;
        }

        protected override List<GridColumnData> CurrentColumns()
        {
            return View.VisibleColumns.Select(c => new GridColumnData { PropertyKey = c.FieldName, Width = c.Width }).ToList();
        }
    }

    /// <summary>Keeps the columns of a tree list.</summary>
    public class TreeDevExpressCustomizer : DevExpressCustomizer
    {
        private readonly TreeList m_treeList;

        public TreeDevExpressCustomizer(TreeList treeList, string contextName)
            : base(treeList, contextName)
        {
            m_treeList = treeList;
        }

        protected override void ClearColumns()
        {
            m_treeList.Columns.Clear();
        }

        protected override void AddColumn(string propertyKey, string caption, int width)
        {
            TreeListColumn column = m_treeList.Columns.Add();
            column.FieldName = propertyKey;
            column.Caption = caption;
            if (width > 0)
                column.Width = width;
        }

        protected override List<GridColumnData> CurrentColumns()
        {
            return m_treeList.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex)
                .Select(c => new GridColumnData { PropertyKey = c.FieldName, Width = c.Width }).ToList();
        }
    }
}
