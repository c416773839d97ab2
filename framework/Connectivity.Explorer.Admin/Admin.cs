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
                // a module's page is an AdminTab, or a control named by its Text that any administrator gets
                var tab = (Control)Activator.CreateInstance(type);
                var adminTab = tab as AdminTab;
                if (adminTab != null && adminTab.AdminTabType != rightsType)
                {
                    tab.Dispose();
                    continue;
                }
                var initializer = tab as IAdminInitializer;
                if (initializer != null && !initializer.Initialize(rightsType))
                    return false;
                var page = new TabPage(adminTab != null ? adminTab.Label : string.IsNullOrEmpty(tab.Text) ? tab.Name : tab.Text) { Tag = tab };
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

    /// <summary>Opens the administration dialog with the pages the application's modules registered.</summary>
    public class AdministrationCommand : Connectivity.Explorer.Framework.ExplorerCommand
    {
        public override void OnExecute(Connectivity.Explorer.Framework.ExplorerCommandContext context)
        {
            using (var form = new AdminToolForm(Connectivity.Explorer.Framework.ExplorerApp.Instance.Title))
            {
                if (form.Initialize(AdminToolRightsTypeEnum.Admin))
                    form.ShowDialog(CommonApp.Instance.MainForm);
            }
        }

        public override void OnUpdate(Connectivity.Explorer.Framework.ExplorerCommandContext context, ref CommandState commandState)
        {
            commandState.Visible = true;
            commandState.Enabled = true;
        }
    }
}

namespace Connectivity.Explorer.Admin
{
    /// <summary>A state's name as the system knows it and the name it is shown by.</summary>
    public class RealNameDisplayNamePair
    {
        public RealNameDisplayNamePair(string realName, string displayName)
        {
            RealName = realName;
            DisplayName = displayName;
        }

        public string RealName { get; private set; }
        public string DisplayName { get; set; }
    }

    /// <summary>A lifecycle scheme whose states may be renamed.</summary>
    public interface ILifeCyclesSchemeNamesControlled
    {
        RealNameDisplayNamePair Scheme { get; }
        List<RealNameDisplayNamePair> States { get; }
    }

    public class LifeCyclesSchemeNamedControlled : ILifeCyclesSchemeNamesControlled
    {
        public LifeCyclesSchemeNamedControlled(RealNameDisplayNamePair scheme, List<RealNameDisplayNamePair> states)
        {
            Scheme = scheme;
            States = states;
        }

        public RealNameDisplayNamePair Scheme { get; private set; }
        public List<RealNameDisplayNamePair> States { get; private set; }
    }

    /// <summary>The lifecycle schemes whose state names the names dialog edits, and their storing.</summary>
    public interface ILifeCyclesSchemeNamesController
    {
        bool init();
        int GetSchemeCount();
        ILifeCyclesSchemeNamesControlled GetScheme(int schemeIdx);
        void SyncToServer();
    }

    /// <summary>Renames the states of lifecycle schemes: a row per state, its name and the name it is shown by.</summary>
    public class LifeCycleSchemeNamesDialog : Connectivity.Explorer.Framework.ExplorerDialog
    {
        private readonly ILifeCyclesSchemeNamesController m_controller;
        private readonly DataGridView m_grid = new DataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public LifeCycleSchemeNamesDialog(ILifeCyclesSchemeNamesController controller)
        {
            m_controller = controller;
            Text = "Lifecycle State Names";
            Size = new Size(420, 300);
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            m_grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "State", ReadOnly = true });
            m_grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = "Display Name" });
            for (int n = 0; n < controller.GetSchemeCount(); n++)
            {
                foreach (RealNameDisplayNamePair state in controller.GetScheme(n).States)
                {
                    int row = m_grid.Rows.Add(state.RealName, state.DisplayName);
                    m_grid.Rows[row].Tag = state;
                }
            }
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            ok.Click += (sender, e) =>
            {
                m_grid.EndEdit();
                foreach (DataGridViewRow row in m_grid.Rows)
                    ((RealNameDisplayNamePair)row.Tag).DisplayName = Convert.ToString(row.Cells[1].Value);
                try
                {
                    m_controller.SyncToServer();
                }
                catch (Exception ex)
                {
                    ManagerMessageBox.Show(ex);
                    DialogResult = DialogResult.None;
                }
            };
            buttons.Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel });
            buttons.Controls.Add(ok);
            Controls.Add(m_grid);
            Controls.Add(buttons);
        }
    }
}
