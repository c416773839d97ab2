using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using Connectivity.Explorer.Framework;

namespace Connectivity.ClientShared.Doc.Presentation.API.Dialogs
{
    /// <summary>
    /// What became of an ownership transfer: how many entities were handed on, and a row per
    /// entity from the table given (its columns with their captions). With mergeAvailable, the
    /// first column is shown once for rows of the same value that follow each other, as a group.
    /// </summary>
    public class ManageOwnershipStatusDialog : ExplorerDialog
    {
        private readonly Label m_summary = new Label { Dock = DockStyle.Top, Height = 28, Padding = new Padding(6), Font = new Font(Control.DefaultFont, FontStyle.Bold) };
        private readonly Label m_header = new Label { Dock = DockStyle.Top, Height = 24, Padding = new Padding(6, 2, 6, 2) };
        private readonly ListView m_results = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
        private readonly Button m_closeButton = new Button { Text = "Close", DialogResult = DialogResult.OK };

        public ManageOwnershipStatusDialog(int successCount, string header, DataTable status, bool mergeAvailable)
        {
            Text = "Manage Ownership";
            Size = new Size(620, 360);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            // The total counts every row of the table, for example "3 of 5 were transferred."
            m_summary.Text = string.Format("{0} of {1} were transferred.", successCount, status.Rows.Count);
            m_header.Text = header;

            foreach (DataColumn column in status.Columns)
                m_results.Columns.Add(column.Caption, column.Ordinal == status.Columns.Count - 1 ? 300 : 140);
            string group = null;
            foreach (DataRow row in status.Rows)
            {
                var cells = new string[status.Columns.Count];
                // Convert.ToString turns a DBNull cell into an empty string.
                for (int n = 0; n < cells.Length; n++)
                    cells[n] = Convert.ToString(row[n]);
                // The check on length guards a table without columns.
                if (mergeAvailable && cells.Length > 0)
                {
                    // The comparison uses the previous row's first cell before it is blanked.
                    // group starts null, so the first row always shows. Rows A, A, B, A show as A,
                    // blank, B, A.
                    bool sameGroup = cells[0] == group;
                    group = cells[0];
                    if (sameGroup)
                        cells[0] = string.Empty;
                }
                m_results.Items.Add(new ListViewItem(cells));
            }

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            buttons.Controls.Add(m_closeButton);
            AcceptButton = m_closeButton;
            CancelButton = m_closeButton;

            // Controls added later dock first. So the buttons take the bottom, the summary sits
            // above the header, and the results fill the rest.
            Controls.Add(m_results);
            Controls.Add(m_header);
            Controls.Add(m_summary);
            Controls.Add(buttons);
        }
    }
}
