using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using File = Connectivity.Services.Document.File;

namespace Connectivity.Explorer.Item
{
    /// <summary>The items a file is linked to, for the user to pick one.</summary>
    public class ItemFileLinksForm : ExplorerDialog
    {
        private readonly ListView m_items = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        /// <summary>
        /// OK stays disabled until exactly one item row is selected.
        /// </summary>
        private readonly Button m_okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };

        public ItemFileLinksForm(File file, List<ItemRevision> itemRevisions)
        {
            Text = file.Name;
            Size = new Size(480, 300);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            m_items.Columns.Add(Resource.IDS_ITEM_NUMBER_COLUMN_HEADER, 140);
            m_items.Columns.Add(Resource.IDS_REVISION, 70);
            m_items.Columns.Add("Title", 240);
            foreach (ItemRevision item in itemRevisions)
                m_items.Items.Add(new ListViewItem(new[] { item.ItemNumber, item.Revision, item.Title }) { Tag = item });
            // MultiSelect is off, so the count is 0 or 1 and OK follows whether a row is chosen.
            m_items.SelectedIndexChanged += (sender, e) => m_okButton.Enabled = m_items.SelectedItems.Count == 1;
            m_items.DoubleClick += (sender, e) =>
            {
                // A double click confirms the same way OK does, but only when it lands with a row
                // selected.
                if (m_items.SelectedItems.Count == 1)
                    DialogResult = DialogResult.OK;
            };

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(m_okButton);
            Controls.Add(m_items);
            Controls.Add(new Label { Dock = DockStyle.Top, Height = 24, Padding = new Padding(6), Text = "The file is linked to these items. Choose the item to go to." });
            Controls.Add(buttons);
            // Enter acts as the OK button.
            AcceptButton = m_okButton;
        }

        /// <summary>The item chosen; null until one is.</summary>
        public ItemRevision SelectedItem
        {
            // This reads the current selection, so it is null when nothing is selected, including
            // after Cancel with no choice.
            get { return m_items.SelectedItems.Count == 1 ? (ItemRevision)m_items.SelectedItems[0].Tag : null; }
        }
    }
}
