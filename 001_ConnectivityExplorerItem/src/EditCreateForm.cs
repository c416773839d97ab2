using System;
using System.Drawing;
using System.Windows.Forms;

using Connectivity.Common;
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

    /// <summary>The tabs of the item form: the general tab with the item's values and links.</summary>
    public class EditCreateTabControl : TabControl
    {
        private readonly GeneralControl m_generalControl = new GeneralControl { Dock = DockStyle.Fill };

        public EditCreateTabControl()
        {
            var general = new TabPage("General");
            general.Controls.Add(m_generalControl);
            TabPages.Add(general);
        }

        public GeneralControl GeneralControl
        {
            get { return m_generalControl; }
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
    }

    /// <summary>
    /// The item form: creates an item (NEW_MODE), edits an iteration (EDIT_MODE) or shows a
    /// revision (READ_MODE). OK keeps what was typed in the revision, once its values keep the
    /// property policies; the caller stores it.
    /// </summary>
    public class EditCreateForm : ExplorerDialog
    {
        private readonly Label m_header = new Label { Dock = DockStyle.Top, Height = 36, Padding = new Padding(8, 4, 8, 4), Font = new Font(Control.DefaultFont.FontFamily, 11f, FontStyle.Bold) };
        private readonly EditCreateTabControl m_tabControl = new EditCreateTabControl { Dock = DockStyle.Fill };
        private readonly Button m_okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button m_cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        private readonly Button m_editButton = new Button { Text = "Edit" };
        private ItemRevisionExplorerObject m_itemRevision;

        public EditCreateForm()
        {
            Size = new Size(620, 600);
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
                m_tabControl.GeneralControl.SetItemRevision(m_itemRevision, mode);
        }

        public void SetItemRevision(ItemRevisionExplorerObject itemRevision)
        {
            m_itemRevision = itemRevision;
            m_tabControl.GeneralControl.SetItemRevision(itemRevision, Mode);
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
                    return;
                CommonMessageBox.Show(errors, Text, ButtonType.OKonly, MessageBoxIcon.Warning);
            }
            catch (FormatException ex)
            {
                CommonMessageBox.Show(ex.Message, Text, ButtonType.OKonly, MessageBoxIcon.Warning);
            }
            DialogResult = DialogResult.None;
        }
    }
}
