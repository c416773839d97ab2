using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace Connectivity.Explorer.Framework
{
    /// <summary>
    /// Tells why an operation was refused: a message, then each restriction with its reason.
    /// Where the user may override the restrictions, a check box lets the operation go on.
    /// </summary>
    public class RestrictionsDialog : Form
    {
        /// <summary>A restriction (what is refused, such as an item) and why.</summary>
        public interface IRestrictionReasonPair
        {
            string Restriction { get; }
            string Reason { get; }
        }

        public class RestrictionReasonPair : IRestrictionReasonPair
        {
            public RestrictionReasonPair(string restriction, string reason)
            {
                Restriction = restriction;
                Reason = reason;
            }

            public string Restriction { get; private set; }
            public string Reason { get; private set; }
        }

        private readonly Label m_info = new Label { Dock = DockStyle.Top, Height = 48, Padding = new Padding(8) };
        private readonly Label m_listingHeading = new Label { Dock = DockStyle.Top, Height = 22, Padding = new Padding(8, 4, 8, 0), Font = new Font(Control.DefaultFont, FontStyle.Bold) };
        private readonly ListView m_list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HeaderStyle = ColumnHeaderStyle.Nonclickable };
        private readonly TextBox m_details = new TextBox { Dock = DockStyle.Bottom, Height = 70, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
        private readonly CheckBox m_override = new CheckBox { Dock = DockStyle.Bottom, Height = 24, Visible = false, Padding = new Padding(8, 0, 0, 0) };
        private readonly Button m_continue = new Button { Text = "Continue", DialogResult = DialogResult.OK, Enabled = false, Visible = false };
        private readonly Button m_close = new Button { Text = "Close", DialogResult = DialogResult.Cancel };
        private readonly ToolTip m_toolTip = new ToolTip();
        private string m_overrideQuestion;

        public RestrictionsDialog(ArrayList restrictionReasonPairs)
        {
            Size = new Size(520, 380);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            m_list.Columns.Add("Restriction", 200);
            m_list.Columns.Add("Reason", 280);
            foreach (IRestrictionReasonPair pair in restrictionReasonPairs)
                m_list.Items.Add(new ListViewItem(new[] { pair.Restriction, pair.Reason }) { Tag = pair });
            m_list.SelectedIndexChanged += (sender, e) => ShowReason();

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            buttons.Controls.Add(m_close);
            buttons.Controls.Add(m_continue);
            m_override.CheckedChanged += (sender, e) => m_continue.Enabled = m_override.Checked;
            m_continue.Click += (sender, e) =>
            {
                if (!string.IsNullOrEmpty(m_overrideQuestion) && MessageBox.Show(this, m_overrideQuestion, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    DialogResult = DialogResult.None;
            };
            AcceptButton = m_close;
            CancelButton = m_close;

            Controls.Add(m_list);
            Controls.Add(m_listingHeading);
            Controls.Add(m_info);
            Controls.Add(m_details);
            Controls.Add(m_override);
            Controls.Add(buttons);
            Load += (sender, e) =>
            {
                m_list.Visible = m_listingHeading.Visible = ItemsDisplay || m_list.Items.Count > 0;
                m_details.Visible = ShowDetails;
                if (m_list.Items.Count > 0)
                    m_list.Items[0].Selected = true;
            };
        }

        /// <summary>Whether the user may override the restrictions and go on.</summary>
        public bool HasOverride
        {
            get { return m_override.Visible; }
            set { m_override.Visible = m_continue.Visible = value; }
        }

        /// <summary>Whether the list of restrictions shows even when it is empty.</summary>
        public bool ItemsDisplay { get; set; }

        /// <summary>Whether the reason of the selected restriction shows in full under the list.</summary>
        public bool ShowDetails { get; set; }

        public void SetMessagesExplicit(string title, string info, string overrideButtonTip, string listingHeading)
        {
            Text = title;
            m_info.Text = info;
            m_listingHeading.Text = listingHeading;
            m_toolTip.SetToolTip(m_continue, overrideButtonTip);
        }

        public void SetMessagesExplicitWithOverride(string title, string info, string overrideButtonTip, string listingHeading, string overrideCheckbox, string overrideQuestion)
        {
            SetMessagesExplicit(title, info, overrideButtonTip, listingHeading);
            m_override.Text = overrideCheckbox;
            m_overrideQuestion = overrideQuestion;
        }

        private void ShowReason()
        {
            m_details.Text = m_list.SelectedItems.Count > 0 ? ((IRestrictionReasonPair)m_list.SelectedItems[0].Tag).Reason : string.Empty;
        }
    }
}
