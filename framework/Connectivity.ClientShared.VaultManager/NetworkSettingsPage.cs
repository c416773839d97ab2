using System;
using System.Windows.Forms;

using Connectivity.Explorer.Admin;
using Connectivity.Server.Common.Util;

namespace Connectivity.ClientShared.VaultManager
{
    /// <summary>
    /// The settings page that shows how this server is reached: the data server it is joined to
    /// and its own web server's address.
    /// </summary>
    public class NetworkSettingsPage : AdminTab, IAdminInitializer
    {
        private readonly TableLayoutPanel m_table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, Padding = new Padding(8) };

        public NetworkSettingsPage()
        {
            // The label column fits its text and the value column takes the remaining width.
            m_table.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            m_table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(m_table);
        }

        public override string Label
        {
            get { return "Network"; }
        }

        public override string HelpKeyword
        {
            get { return "ID_NetworkSettings.htm"; }
        }

        public bool Initialize(AdminToolRightsTypeEnum rightsType)
        {
            LocalSiteConfiguration site = LocalSiteConfiguration.Instance;
            WebserverSection webServer = WebserverSection.Instance();
            // The placeholder is shown instead of reading DataManager when the site is not joined.
            AddRow("Data server:", site.IsConfigured ? site.DataManager.Uri : "(not joined)");
            AddRow("Site:", webServer.SiteName);
            // sslRequired chooses the scheme. The domain name and the active port follow, joined
            // by a colon.
            AddRow("Address:", (webServer.sslRequired ? "https://" : "http://") + webServer.fullyQualifiedDomainName + ":" + webServer.ActivePort);
            // It reports success for every rightsType.
            return true;
        }

        /// <summary>
        /// Each call adds a label and a box, which fill one row of the two columns.
        /// </summary>
        private void AddRow(string label, string value)
        {
            m_table.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 6, 12, 6) });
            // Read-only text boxes still let the user select and copy the value.
            m_table.Controls.Add(new TextBox { Text = value, ReadOnly = true, Dock = DockStyle.Fill });
        }
    }
}
