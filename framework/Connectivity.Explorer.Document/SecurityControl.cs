using System.Linq;
using System.Windows.Forms;

using Connectivity.Services.Item;

namespace Connectivity.Explorer.Document
{
    /// <summary>An access list: the users, each checked when it is allowed.</summary>
    public class SecurityControl : UserControl
    {
        private readonly CheckedListBox m_users = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, DisplayMember = "UserName" };
        private Acl m_acl;

        public SecurityControl()
        {
            Controls.Add(m_users);
        }

        public void Initialize(Acl acl)
        {
            m_acl = acl;
            m_users.Items.Clear();
            foreach (AccessControlEntry entry in acl.Entries)
                m_users.Items.Add(entry, entry.Allow);
        }

        /// <summary>Whether the list can be changed.</summary>
        public void SetACLControlEnable(bool enable)
        {
            m_users.Enabled = enable;
        }

        /// <summary>The access list as the user left it.</summary>
        public Acl GetUpdatedAcl()
        {
            foreach (AccessControlEntry entry in m_acl.Entries)
                entry.Allow = m_users.CheckedItems.Cast<AccessControlEntry>().Contains(entry);
            return m_acl;
        }
    }
}
