using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Item;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The view of the item master: the latest revision of every item of the vault, with the
    /// item properties and the user-defined ones as columns. Its selection is the shell's current
    /// selection while it has the focus; a row's context menu holds the item commands, and a
    /// double click shows the item.
    /// </summary>
    public class ItemMasterControl : UserControl, IExplorerControl, IExplorerDataProvider
    {
        private const string ObjectColumn = "Object";

        /// <summary>The item property columns: system name, and the revision's value.</summary>
        private static readonly KeyValuePair<string, Func<ItemRevision, object>>[] s_columns =
        {
            new KeyValuePair<string, Func<ItemRevision, object>>("Number", r => r.ItemNumber),
            new KeyValuePair<string, Func<ItemRevision, object>>("Revision", r => r.Revision),
            new KeyValuePair<string, Func<ItemRevision, object>>("Title(Item,CO)", r => r.Title),
            new KeyValuePair<string, Func<ItemRevision, object>>("Description(Item,CO)", r => r.Description),
            new KeyValuePair<string, Func<ItemRevision, object>>("CategoryName", r => r.CategoryName),
            new KeyValuePair<string, Func<ItemRevision, object>>("State", r => ItemUI.ItemStateName(r.LifecycleID)),
            new KeyValuePair<string, Func<ItemRevision, object>>("Units", r => r.Unit),
            new KeyValuePair<string, Func<ItemRevision, object>>("LastModifiedDate", r => r.LastModifiedDate)
        };

        private readonly GridControl m_grid = new GridControl { Dock = DockStyle.Fill };
        private readonly GridView m_view;
        private List<PropertyDefinition> m_userDefined = new List<PropertyDefinition>();
        private bool m_columnsBuilt;

        public ItemMasterControl()
        {
            m_view = (GridView)m_grid.MainView;
            m_view.SelectionChanged += (sender, e) => ExplorerApp.Application.ExplorerForm.ViewSelectionChanged();
            m_view.DoubleClick += (sender, e) => ShowItem();
            m_view.MouseDown += OnMouseDown;
            Controls.Add(m_grid);
        }

        #region IExplorerControl Members

        public void Activate(IExplorerObject activator)
        {
            Reload();
        }

        public void Deactivate()
        {
        }

        public CommandProviderSet CommandProviders
        {
            get { return null; }
        }

        public Control Control
        {
            get { return this; }
        }

        public ICustomizer Customizer
        {
            get { return null; }
        }

        public ISelectionProvider SelectionProvider
        {
            get { return null; }
        }

        /// <summary>The selected revisions.</summary>
        public ExplorerSelectionSet SelectionSet
        {
            get { return new ExplorerSelectionSet(m_view.GetSelectedRows().Select(ObjectAt).ToArray()); }
        }

        /// <summary>Selects the row of the item (any iteration of it) and focuses the list.</summary>
        public void SetSelection(IExplorerObject selection, SetSelectionCallback callback)
        {
            var revision = selection as ItemRevisionExplorerObject;
            if (revision == null)
                return;
            for (int row = 0; m_view.IsValidRowHandle(row); row++)
            {
                if (ObjectAt(row).ItemRevision.MasterID != revision.ItemRevision.MasterID)
                    continue;
                m_view.ClearSelection();
                m_view.SelectRow(row);
                m_grid.Focus();
                if (callback != null)
                    callback(ObjectAt(row));
                return;
            }
        }

        /// <summary>Reads the items from the server again, keeping the selection.</summary>
        public new void Refresh()
        {
            ItemDataMgr.Instance.Refresh();
            Reload();
        }

        #endregion

        /// <summary>Reads the item property definitions again (their names and the user-defined ones) and the lifecycle state names, then the items.</summary>
        public void RefreshProperties()
        {
            ItemDataMgr.Instance.RefreshLifeCycleDefinition();
            PropertyProvider provider = ExplorerApp.PropertyManager.GetProviderCache(typeof(ItemRevisionExplorerObject));
            if (provider != null)
                provider.ReloadDefinitions();
            m_columnsBuilt = false;
            Refresh();
        }

        public IExplorerDataModel DataModel(Type modelType)
        {
            return modelType == typeof(ItemDataMgr) ? ItemDataMgr.Instance : null;
        }

        private ItemRevisionExplorerObject ObjectAt(int row)
        {
            return (ItemRevisionExplorerObject)((DataRowView)m_view.GetRow(row))[ObjectColumn];
        }

        private void BuildColumns()
        {
            var type = (ItemObjectType)ExplorerApp.Application.ExplorerTypeManager[typeof(ItemRevisionExplorerObject)];
            m_userDefined = type.GetUserDefinedPropertyDefinitionList();
            // unbound first: Mono's DataGridView paints as it rebinds each column added, and with
            // the list scrolled sideways it fails while it has fewer columns than it scrolled past
            m_grid.DataSource = null;
            m_view.Columns.Clear();
            foreach (KeyValuePair<string, Func<ItemRevision, object>> column in s_columns)
            {
                PropertyDefinition definition = type.GetPropertyDefinition(column.Key);
                m_view.Columns.AddVisible(column.Key, definition != null ? definition.DisplayName : column.Key);
            }
            foreach (PropertyDefinition definition in m_userDefined)
                m_view.Columns.AddVisible("UDP" + definition.Id, definition.DisplayName);
            m_columnsBuilt = true;
        }

        private void Reload()
        {
            List<long> selected = m_view.GetSelectedRows().Select(r => ObjectAt(r).ItemRevision.MasterID).ToList();
            if (!m_columnsBuilt)
                BuildColumns();
            List<ItemRevisionExplorerObject> items = ItemRevisionExplorerObject.ToExplorer(ItemDataMgr.Instance.GetTipItemRevisions());
            if (m_userDefined.Count > 0 && items.Count > 0)
                ItemRevisionExplorerObject.RefreshUdpsForMultipleRevisions(items);

            var table = new DataTable();
            table.Columns.Add(ObjectColumn, typeof(object));
            foreach (KeyValuePair<string, Func<ItemRevision, object>> column in s_columns)
                table.Columns.Add(column.Key, typeof(object));
            foreach (PropertyDefinition definition in m_userDefined)
                table.Columns.Add("UDP" + definition.Id, typeof(string));
            foreach (ItemRevisionExplorerObject item in items)
            {
                DataRow row = table.NewRow();
                row[ObjectColumn] = item;
                foreach (KeyValuePair<string, Func<ItemRevision, object>> column in s_columns)
                    row[column.Key] = column.Value(item.ItemRevision) ?? DBNull.Value;
                foreach (ItemProperty property in m_userDefined.Count > 0 ? item.UDPs.GetPropertyList() : new List<ItemProperty>())
                    row["UDP" + property.Definition.Id] = ItemUI.GetDisplayValue(property.PropertyItem.Value, property.Definition.DataType);
                table.Rows.Add(row);
            }

            m_grid.DataSource = table;
            m_view.ClearSelection();
            for (int row = 0; m_view.IsValidRowHandle(row); row++)
                if (selected.Contains(ObjectAt(row).ItemRevision.MasterID))
                    m_view.SelectRow(row);
        }

        /// <summary>
        /// The item of the row clicked, shown in the item form; where the user chose to edit it
        /// there, OK stores the edited iteration and Cancel deletes it.
        /// </summary>
        private void ShowItem()
        {
            int[] rows = m_view.GetSelectedRows();
            if (rows.Length != 1)
                return;
            EditCreateForm form = null;
            try
            {
                form = new EditCreateForm();
                form.ExplorerDataModel = ItemDataMgr.Instance;
                form.SetMode(ComponentMode.READ_MODE);
                form.SetItemRevision(ObjectAt(rows[0]));
                DialogResult result = form.ShowDialog(FindForm());
                if (form.Mode == ComponentMode.EDIT_MODE)
                {
                    if (result == DialogResult.OK)
                        ItemDataMgr.Instance.UpdateItem(form.GetItemRevision());
                    else
                        ItemDataMgr.Instance.DeleteItemIteration(form.GetItemRevision().ItemRevision);
                    Reload();
                    ExplorerApp.Application.ExplorerForm.ViewSelectionChanged();
                }
            }
            catch (Exception ex)
            {
                if (form != null && form.Mode == ComponentMode.EDIT_MODE)
                    ItemDataMgr.Instance.DeleteItemIteration(form.GetItemRevision().ItemRevision);
                ItemRestrictionUtility.HandleException(ex, (long)ProductOperations.UpdateItem);
            }
            finally
            {
                if (form != null)
                    form.Dispose();
            }
        }

        /// <summary>A right click selects the row under the mouse, if it is not selected, and opens the items' context menu.</summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Right)
                return;
            GridHitInfo hit = m_view.CalcHitInfo(e.Location);
            if (!hit.InRow)
                return;
            if (!m_view.GetSelectedRows().Contains(hit.RowHandle))
            {
                m_view.ClearSelection();
                m_view.SelectRow(hit.RowHandle);
            }
            // the selection is the shell's while the list has the focus
            m_grid.Focus();
            CommonApp.Instance.ContextManager.ShowContextMenu(typeof(ItemRevisionExplorerObject), m_grid, e.Location);
        }
    }
}
