using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Changes the numbers of items being edited: each item's current number beside a new one to
    /// type. OK gives each revision its new number, once every number is filled in and no two are
    /// the same; the caller stores them, and the server refuses a number another item has.
    /// </summary>
    public class ChangeItemNumberForm : ExplorerDialog
    {
        private readonly List<ItemRevision> m_itemRevisions;
        private readonly DataGridView m_numbers = new DataGridView
        {
            Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false,
            AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill, SelectionMode = DataGridViewSelectionMode.CellSelect
        };
        private readonly Button m_okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
        private readonly Button m_cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };

        public ChangeItemNumberForm(List<ItemRevision> itemRevisions)
        {
            m_itemRevisions = itemRevisions;
            Text = Resource.IDS_CHANGE_NUMBER_RESTRICTION_TITLE;
            Size = new Size(460, 300);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            HelpKeyword = "Item Master";

            m_numbers.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Resource.IDS_CHANGEITEMNUMBERFORM_OLDITEMNUMBER_COLUMN, ReadOnly = true });
            m_numbers.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = Resource.IDS_CHANGEITEMNUMBERFORM_NEWITEMNUMBER_COLUMN });
            foreach (ItemRevision itemRevision in itemRevisions)
                m_numbers.Rows.Add(itemRevision.ItemNumber, itemRevision.ItemNumber);

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            buttons.Controls.Add(m_cancelButton);
            buttons.Controls.Add(m_okButton);
            Controls.Add(m_numbers);
            Controls.Add(buttons);
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;
            m_okButton.Click += OnOk;
            Shown += (sender, e) =>
            {
                if (m_numbers.Rows.Count > 0)
                    m_numbers.CurrentCell = m_numbers.Rows[0].Cells[1];
            };
        }

        /// <summary>Keeps the form open while a number is missing or given twice; otherwise gives the revisions their numbers.</summary>
        private void OnOk(object sender, EventArgs e)
        {
            m_numbers.EndEdit();
            List<string> numbers = m_numbers.Rows.Cast<DataGridViewRow>().Select(r => Convert.ToString(r.Cells[1].Value).Trim()).ToList();
            string invalid = numbers.FirstOrDefault(n => n.Length == 0 || numbers.Count(o => string.Equals(o, n, StringComparison.OrdinalIgnoreCase)) > 1);
            if (invalid != null)
            {
                CommonMessageBox.Show(string.Format(Resource.IDS_INVALID_ITEMNUMBER, invalid), Resource.IDS_INVALID_ITEM_NUMBER_CAPTION, ButtonType.OKonly, MessageBoxIcon.Warning);
                DialogResult = DialogResult.None;
                return;
            }
            for (int i = 0; i < m_itemRevisions.Count; i++)
                m_itemRevisions[i].ItemNumber = numbers[i];
        }
    }
}
