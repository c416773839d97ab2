/*
 * A Windows Forms control that adds a dropdown to the base BOM control for switching between one
 * tree view and three flat list views (all, new and updated items), which Initialize builds.
 * Choosing a dropdown entry saves and resets the previously active view, then activates the chosen
 * one. Cell edits in the grid or tree are passed to the BOM UI manager's SetPropertyForUIObj.
 * Edits to the "Title(Item,CO)" column are also raised through OnItemPropertyValueChanged, keyed
 * by item number. Those edit handlers are wired only when BindItemPropertiesChangeEvent is called,
 * and the control can also export to Excel or CSV and end a pending grid edit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Connectivity.Services.Item;
using DevExpress.XtraTreeList.Nodes;
using Connectivity.Explorer.Framework;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraTreeList;

namespace Connectivity.Explorer.Item
{
    public class ItemRevBomAssignControl : ItemRevBomControl
    {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private ComboBox m_bomViewCombo;
        public event ItemPropetiesChangedHandler OnItemPropertyValueChanged;
        /// <summary>
        /// Set to true by the grid's CellValueChanging and cleared once a grid edit on an item row
        /// is committed; SaveEditingValue reads it to tell whether an edit may still be open.
        /// </summary>
        private bool m_valueChanged = false;

        public ItemRevBomAssignControl()
        {
            // InitializeComponent must run first because Initialize fills m_bomViewCombo, which it
            // creates.
            try
            {
                InitializeComponent();
                Initialize();
            }
            catch { }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ItemRevBomAssignControl));
            label1 = new Label();
            m_bomViewCombo = new ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_structureComboBox.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // m_structureLabel
            // 
            resources.ApplyResources(this.m_structureLabel, "m_structureLabel");
            // 
            // m_structureComboBox
            // 
            resources.ApplyResources(this.m_structureComboBox, "m_structureComboBox");
            this.m_structureComboBox.Properties.Appearance.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.m_structureComboBox.Properties.Appearance.Options.UseFont = true;
            this.m_structureComboBox.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
            this.m_structureComboBox.Properties.LookAndFeel.UseWindowsXPTheme = true;
            // 
            // m_showRefDesCheckBox
            // 
            resources.ApplyResources(this.m_showRefDesCheckBox, "m_showRefDesCheckBox");
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // m_bomViewCombo
            // 
            this.m_bomViewCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.m_bomViewCombo, "m_bomViewCombo");
            this.m_bomViewCombo.Name = "m_bomViewCombo";
            this.m_bomViewCombo.SelectedIndexChanged += new System.EventHandler(this.m_bomViewCombo_SelectedIndexChanged);
            // 
            // ItemRevBomAssignControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_bomViewCombo);
            this.Controls.Add(this.label1);
            this.Name = "ItemRevBomAssignControl";
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.m_bomViewCombo, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_structureComboBox.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// The stage is passed as an integer to both the grid and the tree drivers; PreviewItems
        /// turns the status display on, ReviewItems turns it off, and any other stage leaves
        /// DisplayStatus as it was.
        /// </summary>
        public PromoteStage WizardStage
        {
            set
            {
                m_wizardStage = value;

                m_itemsGridOptions.BomGridStage = (int)value;
                m_itemsTreeListOptions.BomTreeStage = (int)value;
                switch (m_wizardStage)
                {
                    case PromoteStage.PreviewItems:
                        DisplayStatus = true;
                        break;
                    case PromoteStage.ReviewItems:
                        DisplayStatus = false;
                        break;
                }
            }
        }

        public bool EnableExplorerObjectMenus
        {
            set
            {
                m_itemsGridOptions.EnableExplorerObjectMenus = value;
                m_itemsTreeListOptions.EnableExplorerObjectMenus = value;
            }
        }

        private void Initialize()
        {
            // In the designer no views are built and no key or edit handlers are attached.
            if (this.DesignMode)
            {
                return;
            }

            m_bomViews.Clear();

            ItemRevBomControl.BaseBomView aView = null;

            // The tree view is the first entry and the initial active view; SelectActiveView also
            // falls back to the first entry when the active view is not listed.
            aView = new ItemRevBomControl.TreeBomView(this);
            m_bomViews.Add(aView);
            m_activeView = aView;

            aView = new ItemRevBomControl.PartsOnlyListBomView(this);
            aView.DisplayName = Resource.IDS_BOMVIEW_TITLE_ALLITEMS;
            aView.ViewType = ItemRevBomControl.BomViewType.AllItems;
            m_bomViews.Add(aView);

            aView = new ItemRevBomControl.PartsOnlyListBomView(this);
            aView.DisplayName = Resource.IDS_BOMVIEW_TITLE_NEWITEMS;
            aView.ViewType = ItemRevBomControl.BomViewType.NewItems;
            m_bomViews.Add(aView);

            aView = new ItemRevBomControl.PartsOnlyListBomView(this);
            aView.DisplayName = Resource.IDS_BOMVIEW_TITLE_UPDATEDITEMS;
            aView.ViewType = ItemRevBomControl.BomViewType.UpdatedItems;
            m_bomViews.Add(aView);

            ResetViews();

            // The combo holds the view objects themselves, so SelectActiveView and the selection
            // handler match entries by reference.
            m_bomViewCombo.Items.Clear();
            for (int i = 0; i < m_bomViews.Count; i++)
            {
                ItemRevBomControl.BaseBomView view = m_bomViews[i];
                m_bomViewCombo.Items.Add(view);
            }

            m_ItemRevBomGridView.KeyDown += new KeyEventHandler(m_ItemRevBomGridView_KeyDown);
            m_ItemRevBomTreeList.KeyDown += new KeyEventHandler(m_ItemRevBomTreeList_KeyDown);
            m_ItemRevBomGridView.CellValueChanging += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(m_ItemRevBomGridView_CellValueChanging);
        }

        /// <summary>
        /// Finds the active view's position in the combo by counting up during the scan: a match on
        /// the third item gives index 2. With no active view, or one that is not listed, the first
        /// entry becomes active. Setting SelectedIndex raises SelectedIndexChanged, but that
        /// handler does nothing because m_activeView already equals the selected item, so
        /// activation happens here, and only if the view is not yet activated.
        /// </summary>
        protected override void SelectActiveView()
        {
            int itemIndex = -1;
            bool found = false;
            if (m_activeView != null)
            {
                foreach (BaseBomView view in m_bomViewCombo.Items)
                {
                    itemIndex++;
                    if (view == m_activeView)
                    {
                        found = true;
                        break;
                    }
                }
            }

            if (!found && m_bomViewCombo.Items.Count > 0)
            {
                itemIndex = 0;
                m_activeView = m_bomViewCombo.Items[0] as BaseBomView;
            }

            m_bomViewCombo.SelectedIndex = itemIndex;

            if (!m_activeView.IsActivated)
            {
                m_activeView.Activate();
            }
        }

        /// <summary>
        /// Reselecting the current view does nothing. The old view's state is saved with
        /// UpdateState and the view is reset only if it had been activated; the new view is then
        /// activated.
        /// </summary>
        private void m_bomViewCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            BaseBomView view = m_bomViewCombo.SelectedItem as BaseBomView;
            if ((view != null) && (m_activeView != view))
            {
                if (m_activeView.IsActivated)
                {
                    UpdateState();
                    m_activeView.Reset();
                }

                m_activeView = view;
                m_activeView.Activate();
            }
        }

        /// <summary>
        /// Ctrl+C hands copying to the grid driver rather than the grid view's own handling; the
        /// tree handler below does the same for the tree driver.
        /// </summary>
        private void m_ItemRevBomGridView_KeyDown(Object sender, KeyEventArgs e)
        {
            if ((e.Control && e.KeyCode == Keys.C))
            {
                m_itemsGridOptions.Copy();
            }
        }

        private void m_ItemRevBomTreeList_KeyDown(Object sender, KeyEventArgs e)
        {
            if ((e.Control && e.KeyCode == Keys.C))
            {
                m_itemsTreeListOptions.Copy();
            }
        }

        /// <summary>
        /// Only item-number changes and ADDTOCO changes repopulate the active view; every other
        /// change type is ignored.
        /// </summary>
        private void m_bomUIMgr_DataChangedListener(object sender, DataChangedEventArgs e)
        {
            if (e.ChangeType == DataChangedEventArgs.DataChangedType.CHANGEITEMNUM || e.ChangeType == DataChangedEventArgs.DataChangedType.ADDTOCO)
            {
                m_activeView.Populate();
            }
        }

        /// <summary>
        /// Rows whose explorer object is not an ItemUIObject are ignored. For a title edit,
        /// listeners get a one-entry dictionary that maps the item number to the new text. Clearing
        /// m_valueChanged at the end tells SaveEditingValue that no edit is pending.
        /// </summary>
        private void m_itemsGridOptions_CellValueChanged(BomGridDriver sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            ItemUIObject item = m_itemsGridOptions.GetRowExplorerObject(e.RowHandle) as ItemUIObject;
            string strColumn = e.Column.FieldName;
            if (item == null)
            {
                return;
            }
            m_bomUIMgr.SetPropertyForUIObj(strColumn, item, e.Value);

            if (e.Column.FieldName == "Title(Item,CO)")
            {
                Dictionary<string, string> changedObject = new Dictionary<string, string>();
                changedObject.Add(item.ItemRevision.ItemRevision.ItemNumber, e.Value.ToString());
                if (OnItemPropertyValueChanged != null)
                    OnItemPropertyValueChanged(changedObject, ChangedDataType.ItemTitle);
            }
                       
            m_valueChanged = false;
        }


        private void m_ItemRevBomGridView_CellValueChanging(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_valueChanged = true;
        }
        /// <summary>
        /// The value is read back from the node instead of the event args. After the property is
        /// set, every tree node that shows the same item revision is refreshed, so an item that
        /// appears under several parents shows the new value everywhere; Apply then runs for the
        /// tree driver.
        /// </summary>
        private void m_itemsTreeListOptions_CellValueChanged(BomTreeDriver sender, DevExpress.XtraTreeList.CellValueChangedEventArgs e)
        {
            // Re-entry guard: while this handler runs, any nested CellValueChanged call returns at
            // once. The flag is cleared however the handler ends, an exception included.
            if (m_bTreeCellChanging)
            {
                return;
            }
            m_bTreeCellChanging = true;
            try
            {
                TreeListNode node = e.Node;
                string strColumn = e.Column.FieldName;
                object oValue = node.GetValue(strColumn);
                ItemUIObject item = node.Tag as ItemUIObject;
                if (item == null)
                {
                    m_bTreeCellChanging = false;
                    return;
                }
                m_bomUIMgr.SetPropertyForUIObj(strColumn, item, oValue);

                foreach (TreeListNode nodeTmp in m_ItemRevBomTreeList.Nodes)
                {
                    UpdateAllNodeValues(item.ItemRevision.ItemRevision, nodeTmp);
                }
                if (e.Column.FieldName == "Title(Item,CO)")
                {
                    Dictionary<string, string> changedObject = new Dictionary<string, string>();
                    changedObject.Add(item.ItemRevision.ItemRevision.ItemNumber, oValue.ToString());
                    if (OnItemPropertyValueChanged != null)
                        OnItemPropertyValueChanged(changedObject, ChangedDataType.ItemTitle);
                }
            
                m_itemsTreeListOptions.Apply();
            }
            finally
            {
                m_bTreeCellChanging = false;
            }
        }

        /// <summary>
        /// Depth-first walk over a node and all of its descendants that matches nodes by revision
        /// Id. Nodes without an ItemUIObject tag are not refreshed, but their children are still
        /// visited.
        /// </summary>
        private void UpdateAllNodeValues(ItemRevision modifiedObject, TreeListNode node)
        {
            ItemUIObject item = node.Tag as ItemUIObject;
            if (item != null)
            {
                if (item.ItemRevision.ItemRevision.Id == modifiedObject.Id)
                {
                    m_itemsTreeListOptions.UpdateObject(item);
                }
            }
            foreach (TreeListNode childNode in node.Nodes)
            {
                UpdateAllNodeValues(modifiedObject, childNode);
            }
        }

        /// <summary>
        /// Call this after the manager and both drivers exist; any that are still null get no
        /// subscription. Each call adds one more subscription to every source that is present.
        /// </summary>
        public void BindItemPropertiesChangeEvent()
        {
            if (m_bomUIMgr != null)
            {
                m_bomUIMgr.DataChangedListener += new DataChangedEventHandler(this.m_bomUIMgr_DataChangedListener);
            }
            if (m_itemsGridOptions != null)
            {
                m_itemsGridOptions.CellValueChanged += new BomGridDriver.CellValueChangedHandler(this.m_itemsGridOptions_CellValueChanged);
            }
            if (m_itemsTreeListOptions != null)
            {
                m_itemsTreeListOptions.CellValueChanged += new BomTreeDriver.CellValueChangedHandler(this.m_itemsTreeListOptions_CellValueChanged);
            }
        }

        /// <summary>
        /// The extension is the text after the last dot, lower-cased, so "Bom.XLSX" gives "xlsx". A
        /// name without a dot gives LastIndexOf -1, so the whole name is used as the extension and
        /// falls to the default case. Extensions other than xls, xlsx and csv export nothing. The
        /// wait cursor is restored in every case.
        /// </summary>
        public void Report(string fileName)
        {
            Cursor tmp = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            string ext = fileName.Substring(fileName.LastIndexOf(".") + 1).ToLower();
            try
            {
                switch (ext)
                {
                    case "xlsx":
                    case "xls":
                        {
                            Document.ExportMgr.ExportToExcel(fileName, this);
                            break;
                        }
                    case "csv":
                        {
                            Document.ExportMgr.ExportToCSV(fileName, this);
                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // A message supplied by the export manager takes priority, shown with its own
                // title; otherwise the exception itself is shown.
                if (Document.ExportMgr.GetExceptionMessage() != null)
                {
                    Common.CommonMessageBox.Show(Document.ExportMgr.GetExceptionMessage(), Document.ExportMgr.GetExceptionTitle());
                }
                else
                {
                    Common.CommonMessageBox.Show(ex);
                }
            }
            finally
            {
                Cursor.Current = tmp;
            }
        }


        /// <summary>
        /// Ends a pending grid edit by moving focus to the first visible column whose field name
        /// differs from the focused one (compared ignoring case) and then back. If no such column
        /// exists, focus never leaves the cell, and focus only moves at all when m_valueChanged is
        /// set.
        /// </summary>
        public void SaveEditingValue()
        {
            if (m_valueChanged)
            {
                DevExpress.XtraGrid.Columns.GridColumn gColumn = null;
                gColumn = m_ItemRevBomGridView.FocusedColumn;
                if (m_ItemRevBomGridView.VisibleColumns.Count > 0 && gColumn != null)
                {
                    foreach (DevExpress.XtraGrid.Columns.GridColumn col in m_ItemRevBomGridView.VisibleColumns)
                    {
                        if (string.Compare(col.FieldName, gColumn.FieldName, true) != 0)
                        {
                            m_ItemRevBomGridView.FocusedColumn = col;
                            break;
                        }
                    }
                }
                m_ItemRevBomGridView.FocusedColumn = gColumn;
            }
        }
    }

}
