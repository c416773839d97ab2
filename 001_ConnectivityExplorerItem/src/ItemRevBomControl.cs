using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

namespace Connectivity.Explorer.Item
{
    /// <summary>The steps of the wizard that assigns items to files: the items previewed, then reviewed.</summary>
    public enum PromoteStage
    {
        PreviewItems,
        ReviewItems
    }

    /// <summary>
    /// The BOM tab of the item form: the BOM of the revision shown, as of its latest iteration or
    /// of one of its released revisions (chosen on the slider above it), in one of its views: the
    /// tree (all levels, or the first), or lists of its items. In a form that creates or edits the
    /// item, items are added under the revision and the quantities and static flags of its own
    /// rows changed; the form stores them with the iteration. The views can be exported.
    /// </summary>
    public class ItemRevBomControl : UserControl, IExportable
    {
        #region Views

        /// <summary>The kinds of view of a BOM.</summary>
        public enum BomViewType
        {
            Tree,
            AllItems,
            NewItems,
            UpdatedItems
        }

        /// <summary>A way of showing the BOM; the control shows one at a time, its active view.</summary>
        public abstract class BaseBomView
        {
            protected readonly ItemRevBomControl m_control;

            protected BaseBomView(ItemRevBomControl control)
            {
                m_control = control;
            }

            public BomViewType ViewType { get; set; }
            public string DisplayName { get; set; }

            /// <summary>Whether the view shows the BOM now.</summary>
            public bool IsActivated { get; private set; }

            /// <summary>Shows the view with the BOM's rows.</summary>
            public void Activate()
            {
                Show();
                Populate();
                IsActivated = true;
                m_control.FocusRemembered();
            }

            /// <summary>Shows the BOM's rows anew.</summary>
            public abstract void Populate();

            /// <summary>The view stops showing the BOM.</summary>
            public void Reset()
            {
                IsActivated = false;
            }

            protected abstract void Show();
            internal abstract List<ItemUIObject> SelectedObjects { get; }
            internal abstract ItemUIObject FocusedObject { get; }
            internal abstract void Focus(ItemUIObject obj);
            internal abstract DataTable GetExportTable();

            public override string ToString()
            {
                return DisplayName;
            }
        }

        /// <summary>The BOM as a tree, the revision's row at its top.</summary>
        public class TreeBomView : BaseBomView
        {
            public TreeBomView(ItemRevBomControl control)
                : base(control)
            {
                ViewType = BomViewType.Tree;
                DisplayName = Resource.IDS_TOOLTIP_TREE_VIEW;
            }

            public override void Populate()
            {
                m_control.m_itemsTreeListOptions.Populate();
            }

            protected override void Show()
            {
                m_control.m_ItemRevBomTreeList.Visible = true;
                m_control.m_ItemRevBomGridControl.Visible = false;
            }

            internal override List<ItemUIObject> SelectedObjects
            {
                get { return m_control.m_itemsTreeListOptions.SelectedObjects; }
            }

            internal override ItemUIObject FocusedObject
            {
                get { return m_control.m_itemsTreeListOptions.FocusedObject; }
            }

            internal override void Focus(ItemUIObject obj)
            {
                m_control.m_itemsTreeListOptions.Focus(obj);
            }

            internal override DataTable GetExportTable()
            {
                return m_control.m_itemsTreeListOptions.GetExportTable();
            }
        }

        /// <summary>
        /// The items under the revision as a list, each once with its total quantity: all of them,
        /// or those that are new or updated since the item's latest committed iteration.
        /// </summary>
        public class PartsOnlyListBomView : BaseBomView
        {
            public PartsOnlyListBomView(ItemRevBomControl control)
                : base(control)
            {
                ViewType = BomViewType.AllItems;
                DisplayName = Resource.IDS_PARTS_LIST_NAME;
            }

            public override void Populate()
            {
                BomUIMgr bom = m_control.m_bomUIMgr;
                m_control.m_itemsGridOptions.SetRows(bom.GetPartsList().Where(r =>
                    ViewType == BomViewType.NewItems ? bom.IsNew(r) : ViewType == BomViewType.UpdatedItems ? bom.IsUpdated(r) : true).ToList());
            }

            protected override void Show()
            {
                m_control.m_ItemRevBomGridControl.Visible = true;
                m_control.m_ItemRevBomTreeList.Visible = false;
            }

            internal override List<ItemUIObject> SelectedObjects
            {
                get { return m_control.m_itemsGridOptions.SelectedObjects; }
            }

            internal override ItemUIObject FocusedObject
            {
                get { return SelectedObjects.FirstOrDefault(); }
            }

            internal override void Focus(ItemUIObject obj)
            {
            }

            internal override DataTable GetExportTable()
            {
                return m_control.m_itemsGridOptions.GetExportTable();
            }
        }

        #endregion

        protected Label m_structureLabel;
        protected ComboBoxEdit m_structureComboBox;
        protected CheckBox m_showRefDesCheckBox;
        protected GridControl m_ItemRevBomGridControl;
        protected GridView m_ItemRevBomGridView;
        protected TreeList m_ItemRevBomTreeList;
        protected BomUIMgr m_bomUIMgr;
        protected BomGridDriver m_itemsGridOptions;
        protected BomTreeDriver m_itemsTreeListOptions;
        protected List<BaseBomView> m_bomViews = new List<BaseBomView>();
        protected BaseBomView m_activeView;
        protected PromoteStage m_wizardStage;
        protected bool m_bTreeCellChanging;

        private readonly Panel m_topPanel = new Panel { Dock = DockStyle.Top, Height = 32 };
        private readonly ItemBomSliderControl m_slider = new ItemBomSliderControl { Dock = DockStyle.Top };
        private readonly FlowLayoutPanel m_buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 34, Padding = new Padding(2) };
        private readonly Button m_exportButton = new Button { Text = "Export...", AutoSize = true };
        private readonly Button m_addButton = new Button { Text = "Add...", AutoSize = true };
        private readonly Label m_statusLabel = new Label { AutoSize = true, Margin = new Padding(6, 8, 6, 0) };
        private readonly ViewSelectorCommand m_viewSelectorCommand = new ViewSelectorCommand();
        private readonly SelectBOMCompareRevisionCommand m_compareRevisionCommand = new SelectBOMCompareRevisionCommand();
        private ItemRevisionExplorerObject m_itemRevision;
        private bool m_latestDisplayed = true;
        private bool m_displayStatus = true;
        private long m_rememberedMasterId;

        public ItemRevBomControl()
        {
            m_bomUIMgr = new BomUIMgr();
            m_bomUIMgr.DataChangedListener += OnBomDataChanged;

            m_structureLabel = new Label { Name = "m_structureLabel", Text = "Structure:", AutoSize = true, Location = new Point(6, 9) };
            m_structureComboBox = new ComboBoxEdit { Name = "m_structureComboBox", Location = new Point(70, 5), Width = 140 };
            m_structureComboBox.Items.AddRange(new object[] { Resource.IDS_MULTI_LEVEL_NAME, Resource.IDS_SINGLE_LEVEL_NAME });
            m_structureComboBox.SelectedIndex = 0;
            m_structureComboBox.SelectedIndexChanged += OnStructureChanged;
            // the vault keeps no reference designators with the links of a BOM, so there are none to show
            m_showRefDesCheckBox = new CheckBox { Name = "m_showRefDesCheckBox", AutoSize = true, Location = new Point(220, 7), Visible = false };
            m_topPanel.Controls.AddRange(new Control[] { m_structureLabel, m_structureComboBox, m_showRefDesCheckBox });

            m_ItemRevBomTreeList = new TreeList { Name = "m_ItemRevBomTreeList", Dock = DockStyle.Fill };
            m_ItemRevBomGridControl = new GridControl { Name = "m_ItemRevBomGridControl", Dock = DockStyle.Fill, Visible = false };
            m_ItemRevBomGridView = (GridView)m_ItemRevBomGridControl.MainView;
            m_itemsTreeListOptions = new BomTreeDriver(m_ItemRevBomTreeList, m_bomUIMgr, "ItemBomTree");
            m_itemsGridOptions = new BomGridDriver(m_ItemRevBomGridControl, m_bomUIMgr, "ItemBomList");
            // the shell's property pane shows the rows selected, as the commands chosen in the form see them
            m_ItemRevBomTreeList.SelectionChanged += (sender, e) => ExplorerForm.SelectionChanged();
            m_ItemRevBomGridView.SelectionChanged += (sender, e) => ExplorerForm.SelectionChanged();

            m_slider.SelectedEffRevChanged += OnSelectedEffRevChanged;
            m_addButton.Click += (sender, e) => AddItems();
            m_exportButton.Click += (sender, e) => new ExportBOMCommand().Execute(this);
            m_buttonPanel.Controls.AddRange(new Control[] { m_exportButton, m_addButton, m_statusLabel });
            VisibleChanged += (sender, e) =>
            {
                if (Visible && IsHandleCreated)
                    BeginInvoke((Action)UpdateState);
            };

            Controls.Add(m_ItemRevBomTreeList);
            Controls.Add(m_ItemRevBomGridControl);
            Controls.Add(m_slider);
            Controls.Add(m_topPanel);
            Controls.Add(m_buttonPanel);

            m_bomViews.Add(new TreeBomView(this));
            m_activeView = m_bomViews[0];
        }

        /// <summary>What the form that shows the BOM does with its revision.</summary>
        public ComponentMode Mode { get; private set; }

        /// <summary>The BOM's editor, a BomUIMgr.</summary>
        public object BomEditor
        {
            get { return m_bomUIMgr; }
        }

        /// <summary>The rows selected in the active view; null while no BOM is shown.</summary>
        public BomSelectionContext Context
        {
            get { return m_bomUIMgr.Root != null ? new BomSelectionContext(m_bomUIMgr.Root, m_activeView.IsActivated ? m_activeView.SelectedObjects : new List<ItemUIObject>()) : null; }
        }

        public TreeList TreeList
        {
            get { return m_ItemRevBomTreeList; }
        }

        /// <summary>The focused row of the tree.</summary>
        public TreeListNode SelectedTreeListNode
        {
            get { return m_ItemRevBomTreeList.FocusedNode; }
        }

        /// <summary>Whether the BOM is compared with another revision's; this control shows one BOM at a time.</summary>
        public bool CompareMode { get; set; }

        /// <summary>Whether the line under the BOM tells how many items it has, and how many are new or updated.</summary>
        public bool DisplayStatus
        {
            get { return m_displayStatus; }
            set
            {
                m_displayStatus = value;
                m_statusLabel.Visible = value;
            }
        }

        /// <summary>Whether the BOM has changes the form has not stored yet.</summary>
        public bool IsDirty
        {
            get { return m_bomUIMgr.IsDirty; }
            set { m_bomUIMgr.IsDirty = value; }
        }

        /// <summary>Whether the BOM shown is the revision's latest rather than a released revision's.</summary>
        public bool IsLatetestRevisionDisplayed
        {
            get { return m_latestDisplayed; }
        }

        public bool IsTreeDisplayed
        {
            get { return m_activeView is TreeBomView && m_activeView.IsActivated; }
        }

        /// <summary>Shows the BOM of the revision, for the form's mode; the same iteration again keeps the changes made to its BOM.</summary>
        public void SetItemRevision(ItemRevisionExplorerObject itemRevision, ComponentMode mode)
        {
            bool same = m_itemRevision != null && m_bomUIMgr.Root != null && m_itemRevision.ItemRevision.IterationID == itemRevision.ItemRevision.IterationID && Mode == mode;
            m_itemRevision = itemRevision;
            Mode = mode;
            if (same)
            {
                m_activeView.Populate();
                UpdateStatus();
                return;
            }

            // the slider offers the released revisions of an item that has been stored
            m_slider.EffectiveRevCollection = mode == ComponentMode.NEW_MODE ? null : ItemServices.Instance.GetBOMEffectiveRevisions(itemRevision.ItemRevision.MasterID);
            m_slider.LatestRevision = new BOMEffectiveRevision(itemRevision.ItemRevision.IterationID, itemRevision.ItemRevision.Revision, DateTime.Now);
            m_slider.Mode = true;
            m_slider.Populate();
            LoadBom(itemRevision, DateTime.Now, true);
        }

        private void LoadBom(ItemRevisionExplorerObject revision, DateTime date, bool latest)
        {
            m_latestDisplayed = latest;
            m_bomUIMgr.Load(revision, date, Mode, latest);
            ResetViews();
            SelectActiveView();
            m_addButton.Enabled = m_bomUIMgr.Editable;
            UpdateStatus();
        }

        /// <summary>Stores the BOM's changes with the edited iteration.</summary>
        public void Save()
        {
            m_bomUIMgr.Save();
        }

        /// <summary>Every view stops showing the BOM; the active view shows it again once selected.</summary>
        public void ResetViews()
        {
            foreach (BaseBomView view in m_bomViews)
                view.Reset();
        }

        /// <summary>Shows the BOM in the active view.</summary>
        protected virtual void SelectActiveView()
        {
            if (m_activeView == null)
                m_activeView = m_bomViews[0];
            if (!m_activeView.IsActivated)
                m_activeView.Activate();
        }

        /// <summary>
        /// Keeps which item the active view has focused, for the view shown next, and enables the
        /// structure (view) selector and the revision slider as their commands say.
        /// </summary>
        public void UpdateState()
        {
            ItemUIObject focused = m_activeView != null && m_activeView.IsActivated ? m_activeView.FocusedObject : null;
            if (focused != null)
                m_rememberedMasterId = focused.ItemRevision.ItemRevision.MasterID;
            // the commands are asked while the form is the window the user works in
            Form active = ExplorerForm.ActiveWindow;
            if (ExplorerApp.Application == null || active == null || active != FindForm())
                return;
            ExplorerCommand.CommandState state = null;
            m_viewSelectorCommand.Update(ref state, true);
            m_structureComboBox.Enabled = state.Enabled;
            state = null;
            m_compareRevisionCommand.Update(ref state, true);
            m_slider.Enabled = state.Enabled;
        }

        /// <summary>The active view focuses the item that the view before it had focused.</summary>
        private void FocusRemembered()
        {
            ItemUIObject row = m_bomUIMgr.GetAllRows().FirstOrDefault(r => r.ItemRevision.ItemRevision.MasterID == m_rememberedMasterId);
            if (row != null)
                m_activeView.Focus(row);
        }

        private void UpdateStatus()
        {
            List<ItemUIObject> parts = m_bomUIMgr.GetPartsList();
            m_statusLabel.Text = string.Format(Resource.IDS_STATUSBAR, parts.Count, parts.Count(m_bomUIMgr.IsNew), parts.Count(m_bomUIMgr.IsUpdated));
        }

        private void OnBomDataChanged(object sender, DataChangedEventArgs e)
        {
            if (e.ChangeType == DataChangedEventArgs.DataChangedType.QTYCHANGE && IsTreeDisplayed)
            {
                foreach (ItemUIObject row in e.Objects)
                    m_itemsTreeListOptions.UpdateObject(row);
            }
            else if (e.ChangeType == DataChangedEventArgs.DataChangedType.QTYCHANGE || e.ChangeType == DataChangedEventArgs.DataChangedType.ADDITEMS)
            {
                m_activeView.Populate();
            }
            UpdateStatus();
        }

        private void OnStructureChanged(object sender, EventArgs e)
        {
            m_itemsTreeListOptions.FirstLevelOnly = m_structureComboBox.SelectedIndex == 1;
            if (IsTreeDisplayed)
                m_activeView.Populate();
        }

        /// <summary>The slider's revision is shown: the latest BOM, which keeps its changes, or a released revision's as it took effect.</summary>
        private void OnSelectedEffRevChanged(object sender, SelectValueChangedEventArgs e)
        {
            if (m_itemRevision == null)
                return;
            try
            {
                if (e.IsLatest)
                {
                    LoadBom(m_itemRevision, DateTime.Now, true);
                    return;
                }
                if (m_latestDisplayed && m_bomUIMgr.IsDirty)
                    m_bomUIMgr.Save();
                LoadBom(new ItemRevisionExplorerObject(ItemServices.Instance.GetItemRevisionByItemIterationId(e.Revision.ItemIterationId)), e.EffectiveDate, false);
            }
            catch (Exception ex)
            {
                ItemRestrictionUtility.HandleException(ex, (long)ProductOperations.InsertBoms);
            }
        }

        /// <summary>The user picks items of the vault (not those under the revision already), which are added under it.</summary>
        private void AddItems()
        {
            List<long> present = m_bomUIMgr.GetChildren(m_bomUIMgr.Root).Select(r => r.ItemRevision.ItemRevision.MasterID).ToList();
            List<ItemRevision> items = ItemDataMgr.Instance.GetTipItemRevisions()
                .Where(r => r.MasterID != m_itemRevision.ItemRevision.MasterID && !present.Contains(r.MasterID) && r.LifecycleID != ItemUI.LifeCycleDef_Obsolete_StateId).ToList();
            using (var dialog = new Form { Text = m_addButton.Text.TrimEnd('.'), Size = new Size(460, 360), StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false })
            {
                var list = new ListBox { Name = "m_items", Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended };
                list.Items.AddRange(items.Select(r => (object)new KeyValuePair<ItemRevision, string>(r, r.ItemNumber + "  " + r.Title)).ToArray());
                list.DisplayMember = "Value";
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
                buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
                buttons.Controls.Add(new Button { Name = "m_okButton", Text = "OK", DialogResult = DialogResult.OK });
                dialog.Controls.Add(list);
                dialog.Controls.Add(buttons);
                if (dialog.ShowDialog(FindForm()) != DialogResult.OK)
                    return;
                try
                {
                    m_bomUIMgr.AddItems(list.SelectedItems.Cast<KeyValuePair<ItemRevision, string>>().Select(p => p.Key).ToList());
                }
                catch (Exception ex)
                {
                    ItemRestrictionUtility.HandleException(ex, (long)ProductOperations.InsertBoms);
                }
            }
        }

        #region IExportable Members

        /// <summary>The active view's rows, with the columns it shows.</summary>
        public DataTable GetExportTable()
        {
            return m_activeView.GetExportTable();
        }

        #endregion
    }
}
