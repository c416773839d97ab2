using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>What a form or control of an item does with the revision it shows.</summary>
    public enum ComponentMode
    {
        /// <summary>Shows the revision; nothing can be changed.</summary>
        READ_MODE,
        /// <summary>A new item, created when the form opened; OK stores it, Cancel deletes it.</summary>
        NEW_MODE,
        /// <summary>An iteration opened for editing; OK stores it, Cancel deletes it.</summary>
        EDIT_MODE
    }

    /// <summary>
    /// The tabs of the item form: the general tab with the item's values and links, its BOM, where
    /// it is used, and the tabs add-ins add to items. A tab reads what it shows once it is first
    /// shown for a revision.
    /// </summary>
    public class EditCreateTabControl : TabControl
    {
        private readonly GeneralControl m_generalControl = new GeneralControl { Dock = DockStyle.Fill };
        private readonly ItemRevBomAssignControl m_bomControl = new ItemRevBomAssignControl { Dock = DockStyle.Fill };
        private readonly ItemRevWhereUsedControl m_whereUsedControl = new ItemRevWhereUsedControl { Dock = DockStyle.Fill };
        private readonly HashSet<Control> m_loaded = new HashSet<Control>();
        private ItemRevisionExplorerObject m_itemRevision;
        private ComponentMode m_mode;

        public EditCreateTabControl()
        {
            AddTab("General", m_generalControl);
            AddTab("Bill of Materials", m_bomControl);
            AddTab("Where Used", m_whereUsedControl);
            foreach (CommandExtensionTabManager.Tab tab in CommandExtensionTabManager.Instance.GetTabs("Item"))
            {
                var page = new CommandExtensionItemTabPageControl(tab.Id, tab.Label, tab.ControlType, CommandExtensionTabManager.Instance);
                AddTab(page.Label, page);
            }
            m_bomControl.BindItemPropertiesChangeEvent();
            // a title changed in the BOM is the form's item's: the general tab shows it
            m_bomControl.OnItemPropertyValueChanged += (changed, type) =>
            {
                if (type == ChangedDataType.ItemTitle && m_itemRevision != null && changed.ContainsKey(m_itemRevision.ItemRevision.ItemNumber))
                    m_generalControl.SetDisplayTitle(changed[m_itemRevision.ItemRevision.ItemNumber]);
            };
            SelectedIndexChanged += (sender, e) => LoadVisibleControl();
        }

        private void AddTab(string text, Control control)
        {
            var page = new TabPage(text);
            page.Controls.Add(control);
            TabPages.Add(page);
        }

        public GeneralControl GeneralControl
        {
            get { return m_generalControl; }
        }

        public ItemRevBomControl BomControl
        {
            get { return m_bomControl; }
        }

        public ItemRevWhereUsedControl WhereUsedControl
        {
            get { return m_whereUsedControl; }
        }

        /// <summary>The control of the tab shown.</summary>
        public Control VisibleControl
        {
            get { return SelectedTab != null && SelectedTab.Controls.Count > 0 ? SelectedTab.Controls[0] : null; }
        }

        /// <summary>Reads the revision's file links and attachments from the server again.</summary>
        public void ReloadAttachments()
        {
            m_generalControl.ReloadFileLinks();
        }

        /// <summary>The tabs show the revision, for the form's mode; the tab shown reads it now.</summary>
        internal void SetItemRevision(ItemRevisionExplorerObject itemRevision, ComponentMode mode)
        {
            m_itemRevision = itemRevision;
            m_mode = mode;
            m_loaded.Clear();
            LoadVisibleControl();
        }

        private void LoadVisibleControl()
        {
            Control control = VisibleControl;
            if (m_itemRevision == null || control == null || control == m_generalControl || !m_loaded.Add(control))
                return;
            try
            {
                if (control == m_bomControl)
                    m_bomControl.SetItemRevision(m_itemRevision, m_mode);
                else if (control == m_whereUsedControl)
                    m_whereUsedControl.SetItemRevision(m_itemRevision, m_mode);
                else if (control is CommandExtensionItemTabPageControl)
                    ((CommandExtensionItemTabPageControl)control).Populate(m_itemRevision);
            }
            catch (Exception ex)
            {
                CommonMessageBox.Show(ex);
            }
        }
    }

    /// <summary>
    /// The item form: creates an item (NEW_MODE), edits an iteration (EDIT_MODE) or shows a
    /// revision (READ_MODE). OK keeps what was typed in the revision, once its values keep the
    /// property policies, and stores the changes of its BOM with the iteration; the caller stores
    /// the iteration.
    /// </summary>
    public class EditCreateForm : ExplorerDialog, ICommandContextProvider
    {
        /// <summary>The item form as the active control of the commands chosen in it.</summary>
        public class EditCreateFormControlObject
        {
            public EditCreateFormControlObject(Control control)
            {
                Control = control;
            }

            public Control Control { get; private set; }
        }

        private readonly Label m_header = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(8, 4, 8, 4), Font = new Font(Control.DefaultFont.FontFamily, 11f, FontStyle.Bold) };
        private readonly EditCreateTabControl m_tabControl = new EditCreateTabControl { Dock = DockStyle.Fill };
        private readonly Button m_okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button m_cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        private readonly Button m_editButton = new Button { Text = "Edit" };
        private ItemRevisionExplorerObject m_itemRevision;

        public EditCreateForm()
        {
            Size = new Size(760, 620);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            ShowInTaskbar = false;
            HelpKeyword = "Item Master";
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            buttons.Controls.Add(m_cancelButton);
            buttons.Controls.Add(m_okButton);
            buttons.Controls.Add(m_editButton);
            Controls.Add(m_tabControl);
            Controls.Add(m_header);
            Controls.Add(buttons);
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;
            m_okButton.Click += OnOk;
            m_editButton.Click += OnEdit;
            SetMode(ComponentMode.READ_MODE);
        }

        public ComponentMode Mode { get; private set; }

        public EditCreateTabControl TabControl
        {
            get { return m_tabControl; }
        }

        /// <summary>The item data the form works through.</summary>
        public ItemDataMgr ExplorerDataModel { get; set; }

        public void SetMode(ComponentMode mode)
        {
            Mode = mode;
            Text = mode == ComponentMode.NEW_MODE ? "New Item" : mode == ComponentMode.EDIT_MODE ? "Edit Item" : "Item";
            m_okButton.Visible = mode != ComponentMode.READ_MODE;
            m_editButton.Visible = mode == ComponentMode.READ_MODE && ExplorerDataModel != null;
            m_cancelButton.Text = mode == ComponentMode.READ_MODE ? "Close" : "Cancel";
            if (m_itemRevision != null)
            {
                m_tabControl.GeneralControl.SetItemRevision(m_itemRevision, mode);
                m_tabControl.SetItemRevision(m_itemRevision, mode);
            }
        }

        public void SetItemRevision(ItemRevisionExplorerObject itemRevision)
        {
            m_itemRevision = itemRevision;
            m_tabControl.GeneralControl.SetItemRevision(itemRevision, Mode);
            m_tabControl.SetItemRevision(itemRevision, Mode);
            SetDisplayNumber(itemRevision.ItemRevision.ItemNumber);
        }

        /// <summary>The revision, with what was typed once OK was chosen.</summary>
        public ItemRevisionExplorerObject GetItemRevision()
        {
            return m_itemRevision;
        }

        public void SetDisplayNumber(string number)
        {
            m_header.Text = number + "  (" + m_itemRevision.ItemRevision.Revision + ")";
            m_tabControl.GeneralControl.SetDisplayNumber(number);
        }

        /// <summary>Opens the item shown for editing: a new iteration of it, which OK then stores and Cancel deletes.</summary>
        private void OnEdit(object sender, EventArgs e)
        {
            try
            {
                SetItemRevision(new ItemRevisionExplorerObject(ExplorerDataModel.EditItemRevision(m_itemRevision.ItemRevision)));
                SetMode(ComponentMode.EDIT_MODE);
            }
            catch (Exception ex)
            {
                ItemRestrictionUtility.HandleException(ex, (long)ProductOperations.EditItem);
            }
        }

        /// <summary>Keeps the form open while a value is not valid or breaks the property policies.</summary>
        private void OnOk(object sender, EventArgs e)
        {
            try
            {
                m_tabControl.GeneralControl.Save();
                string errors;
                if (string.IsNullOrEmpty(m_itemRevision.ItemRevision.ItemNumber))
                    errors = Resource.IDS_ENTER_ITEMNUMBER_FIRST;
                else if (ItemUI.IsValidRevision(m_itemRevision, out errors))
                {
                    if (!SaveBom())
                        DialogResult = DialogResult.None;
                    return;
                }
                CommonMessageBox.Show(errors, Text, ButtonType.OKonly, MessageBoxIcon.Warning);
            }
            catch (FormatException ex)
            {
                CommonMessageBox.Show(ex.Message, Text, ButtonType.OKonly, MessageBoxIcon.Warning);
            }
            DialogResult = DialogResult.None;
        }

        /// <summary>Stores the BOM's changes with the iteration; false, once the user is shown why, if the server refuses them.</summary>
        private bool SaveBom()
        {
            if (!m_tabControl.BomControl.IsDirty)
                return true;
            try
            {
                m_tabControl.BomControl.Save();
                return true;
            }
            catch (Exception ex)
            {
                ItemRestrictionUtility.HandleException(ex, (long)ProductOperations.InsertBoms);
                return false;
            }
        }

        #region ICommandContextProvider Members

        /// <summary>The commands chosen in the form have it as their active control.</summary>
        public object GetActiveControl(Control focused)
        {
            return new EditCreateFormControlObject(this);
        }

        /// <summary>The rows selected in the BOM or where-used tab, while it is shown.</summary>
        public ExplorerSelectionSet SelectionSet
        {
            get
            {
                BomSelectionContext context = m_tabControl.VisibleControl == m_tabControl.BomControl ? m_tabControl.BomControl.Context
                    : m_tabControl.VisibleControl == m_tabControl.WhereUsedControl ? m_tabControl.WhereUsedControl.Context : null;
                return context != null ? context.SelectionSet : null;
            }
        }

        #endregion
    }
}
