using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Connectivity.ClientShared.VaultManager;
using Connectivity.Common;

namespace Connectivity.Explorer.Admin
{
    /// <summary>The administration rights a settings page needs.</summary>
    public enum AdminToolRightsTypeEnum
    {
        Admin
    }

    /// <summary>A page that needs data before it is shown; false keeps the dialog from opening.</summary>
    public interface IAdminInitializer
    {
        bool Initialize(AdminToolRightsTypeEnum rightsType);
    }

    /// <summary>A page of the administration dialog.</summary>
    public class AdminTab : UserControl
    {
        public virtual string Label
        {
            get { return Name; }
        }

        public virtual string HelpKeyword
        {
            get { return null; }
        }

        public virtual AdminToolRightsTypeEnum AdminTabType
        {
            get { return AdminToolRightsTypeEnum.Admin; }
        }
    }

    /// <summary>The tab control of the administration dialog, with the pages the application registered.</summary>
    public class AdminToolTabControl : TabControl
    {
        /// <summary>The page types registered by the application, in registration order.</summary>
        public class AdminTabManager
        {
            private readonly List<Type> m_tabs = new List<Type>();

            public void RegisterAdminTab(Type tabType)
            {
                if (!m_tabs.Contains(tabType))
                    m_tabs.Add(tabType);
            }

            internal IEnumerable<Type> Tabs
            {
                get { return m_tabs; }
            }
        }

        public static readonly AdminTabManager TabManager = new AdminTabManager();

        /// <summary>
        /// Adds a page of each registered type that the rights allow; false when a page could not
        /// get its data.
        /// </summary>
        internal bool Initialize(AdminToolRightsTypeEnum rightsType)
        {
            foreach (Type type in TabManager.Tabs)
            {
                var tab = (AdminTab)Activator.CreateInstance(type);
                if (tab.AdminTabType != rightsType)
                {
                    tab.Dispose();
                    continue;
                }
                var initializer = tab as IAdminInitializer;
                if (initializer != null && !initializer.Initialize(rightsType))
                    return false;
                var page = new TabPage(tab.Label) { Tag = tab };
                tab.Dock = DockStyle.Fill;
                page.Controls.Add(tab);
                TabPages.Add(page);
            }
            return TabPages.Count > 0;
        }
    }

    /// <summary>The administration dialog: the registered settings pages, a Close and a Help button.</summary>
    public class AdminToolForm : Form
    {
        private readonly AdminToolTabControl m_tabs = new AdminToolTabControl { Dock = DockStyle.Fill };

        public AdminToolForm(string title)
        {
            Text = title;
            Size = new Size(560, 460);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            var close = new Button { Text = "Close", DialogResult = DialogResult.OK };
            var help = new Button { Text = "Help" };
            help.Click += (sender, e) => ShowHelp();
            buttons.Controls.Add(close);
            buttons.Controls.Add(help);
            AcceptButton = CancelButton = close;

            Controls.Add(m_tabs);
            Controls.Add(buttons);
            HelpRequested += (sender, e) =>
            {
                ShowHelp();
                e.Handled = true;
            };
        }

        /// <summary>Builds the pages the rights allow; false means the dialog cannot be shown.</summary>
        public bool Initialize(AdminToolRightsTypeEnum rightsType)
        {
            try
            {
                return m_tabs.Initialize(rightsType);
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
                return false;
            }
        }

        private void ShowHelp()
        {
            var tab = m_tabs.SelectedTab != null ? m_tabs.SelectedTab.Tag as AdminTab : null;
            if (tab != null && CommonApp.Instance.HelpRequested_New != null)
                CommonApp.Instance.HelpRequested_New(CommonApp.Instance.HelpProductName, tab.HelpKeyword);
        }
    }
}
