using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Foundation.Requests;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The general tab of the item form: the revision's number, title, description, category,
    /// units and state, its user-defined properties and its linked files. What may be changed
    /// follows the mode; Save writes it into the revision.
    /// </summary>
    public class GeneralControl : UserControl
    {
        private readonly TableLayoutPanel m_layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(6) };
        private readonly TextBox m_number = new TextBox { Dock = DockStyle.Fill };
        private readonly Label m_revision = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft };
        private readonly TextBox m_title = new TextBox { Dock = DockStyle.Fill };
        private readonly TextBox m_description = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = 48 };
        private readonly ComboBox m_category = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        private readonly TextBox m_units = new TextBox { Dock = DockStyle.Fill };
        private readonly ComboBox m_state = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name" };
        private readonly DataGridView m_properties = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, Height = 110
        };
        private readonly ItemAssocFilesControl m_fileLinks = new ItemAssocFilesControl { Dock = DockStyle.Fill };
        private ItemRevisionExplorerObject m_itemRevision;
        private ComponentMode m_mode;

        public GeneralControl()
        {
            // Labels get 110 px; the values get the rest of the width.
            m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            m_layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            AddRow(Resource.IDS_NUMBER, m_number);
            AddRow(Resource.IDS_REVISION, m_revision);
            AddRow("Title", m_title);
            AddRow("Description", m_description);
            AddRow("Category", m_category);
            AddRow("Units", m_units);
            AddRow("State", m_state);
            m_properties.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Property", ReadOnly = true });
            m_properties.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Value" });
            AddRow("Properties", m_properties);
            AddRow("Linked files", m_fileLinks);
            // The last row, the linked files, takes the height the other rows leave.
            m_layout.RowStyles[m_layout.RowStyles.Count - 1] = new RowStyle(SizeType.Percent, 100);
            Controls.Add(m_layout);
        }

        /// <summary>Set when the revision the form shows was replaced, so that the tab shows it anew.</summary>
        public bool IsResetItemRevision { get; set; }

        /// <summary>Whether the revision shown is the item's latest.</summary>
        public bool isLatestVersion { get; set; }

        public ItemAssocFilesControl FileLinksControl
        {
            get { return m_fileLinks; }
        }

        private void AddRow(string label, Control control)
        {
            m_layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // The row index is the style just added, so the label and its control share a row; the
            // style must be added first.
            m_layout.Controls.Add(new Label { Text = label, Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleLeft }, 0, m_layout.RowStyles.Count - 1);
            m_layout.Controls.Add(control, 1, m_layout.RowStyles.Count - 1);
        }

        /// <summary>Shows the revision; the mode decides what may be changed.</summary>
        public void SetItemRevision(ItemRevisionExplorerObject itemRevision, ComponentMode mode)
        {
            m_itemRevision = itemRevision;
            m_mode = mode;
            ItemRevision revision = itemRevision.ItemRevision;
            m_number.Text = revision.ItemNumber;
            m_revision.Text = revision.Revision;
            m_title.Text = revision.Title;
            m_description.Text = revision.Description;
            m_units.Text = revision.Unit;
            // the state, and in a form that changes the item, the states it may go to
            List<LifeCycleDefinition> states = ItemDataMgr.Instance.GetLifeCycleDefinitions();
            // If the state is not found, the combo stays empty and Save keeps the revision's
            // LifecycleID.
            LifeCycleDefinition state = states.FirstOrDefault(d => d.Id == revision.LifecycleID);
            m_state.Items.Clear();
            if (state != null)
            {
                m_state.Items.Add(state);
                if (mode != ComponentMode.READ_MODE)
                    m_state.Items.AddRange(states.Where(d => state.SuccessorStateIDs.Contains(d.Id)).Cast<object>().ToArray());
                m_state.SelectedIndex = 0;
            }

            var categories = new GetAvailableCategories("ITEM");
            // The categories are fetched from the server, synchronously, each time a revision is
            // shown.
            RequestRuntimeManager.Instance.RequestExecutor.Execute(categories);
            m_category.Items.Clear();
            foreach (EntityCategory category in categories.Result)
                m_category.Items.Add(category);
            // If the category is not found, none is selected and Save keeps the old CategoryId.
            m_category.SelectedItem = categories.Result.FirstOrDefault(c => c.ID == revision.CategoryId);

            m_properties.Rows.Clear();
            foreach (ItemProperty property in itemRevision.UDPs.GetPropertyList())
            {
                int row = m_properties.Rows.Add(property.Definition.DisplayName, ItemUI.GetDisplayValue(property.PropertyItem.Value, property.Definition.DataType));
                // Save reads the property back from the Tag, so every row must come from here.
                m_properties.Rows[row].Tag = property;
            }

            bool editing = mode != ComponentMode.READ_MODE;
            // The number can be typed only for a new item.
            m_number.ReadOnly = mode != ComponentMode.NEW_MODE;
            m_title.ReadOnly = m_description.ReadOnly = m_units.ReadOnly = !editing;
            m_category.Enabled = m_state.Enabled = editing;
            m_properties.ReadOnly = !editing;
            // Set after the grid's ReadOnly so that the property names stay read-only in every
            // mode.
            m_properties.Columns[0].ReadOnly = true;
            m_fileLinks.Mode = mode;
            m_fileLinks.SetFileLinks(revision);
            isLatestVersion = ItemDataMgr.Instance.IsLatestVersion(revision, false);
            // The revision is shown now, so the reset flag is cleared.
            IsResetItemRevision = false;
        }

        public void SetDisplayNumber(string number)
        {
            m_number.Text = number;
        }

        /// <summary>Shows a title given to the revision elsewhere in the form.</summary>
        public void SetDisplayTitle(string title)
        {
            m_title.Text = title;
        }

        /// <summary>Reads the revision's links from the server again.</summary>
        internal void ReloadFileLinks()
        {
            m_fileLinks.SetFileLinks(ItemServices.Instance.GetItemRevisionByItemIterationId(m_itemRevision.ItemRevision.IterationID));
        }

        /// <summary>Writes what was typed into the revision; a value that is not of its property's type throws a FormatException.</summary>
        public void Save()
        {
            // Read mode writes nothing.
            if (m_mode == ComponentMode.READ_MODE)
                return;
            // Every value is parsed before anything is assigned, so a FormatException leaves the
            // revision unchanged.
            var values = new List<KeyValuePair<ItemProperty, object>>();
            foreach (DataGridViewRow row in m_properties.Rows)
            {
                var property = (ItemProperty)row.Tag;
                values.Add(new KeyValuePair<ItemProperty, object>(property, Parse(Convert.ToString(row.Cells[1].Value), property.Definition)));
            }

            ItemRevision revision = m_itemRevision.ItemRevision;
            // Only the number is trimmed; the other text goes in as typed.
            revision.ItemNumber = m_number.Text.Trim();
            revision.Title = m_title.Text;
            revision.Description = m_description.Text;
            revision.Unit = m_units.Text;
            if (m_category.SelectedItem != null)
                revision.CategoryId = ((EntityCategory)m_category.SelectedItem).ID;
            if (m_state.SelectedItem != null)
                revision.LifecycleID = ((LifeCycleDefinition)m_state.SelectedItem).Id;
            foreach (KeyValuePair<ItemProperty, object> value in values)
                value.Key.PropertyItem.Value = value.Value;
        }

        private static object Parse(string text, PropertyDefinition definition)
        {
            // An empty cell clears the value.
            if (string.IsNullOrEmpty(text))
                return null;
            try
            {
                switch (definition.DataType)
                {
                    case PropertyDefinition.EDataType.Numeric: return double.Parse(text, CultureInfo.CurrentCulture);
                    case PropertyDefinition.EDataType.DateTime: return DateTime.Parse(text, CultureInfo.CurrentCulture);
                    // The localized yes gives true and no gives false. Other text goes to
                    // bool.Parse, so "true" works and "maybe" throws.
                    case PropertyDefinition.EDataType.Bool: return text == Resource.IDS_YES || (text != Resource.IDS_NO && bool.Parse(text));
                    default: return text;
                }
            }
            catch (FormatException)
            {
                // The message names the text and the property, for the user to see.
                throw new FormatException("'" + text + "' is not a value of " + definition.DisplayName + ".");
            }
        }
    }
}
