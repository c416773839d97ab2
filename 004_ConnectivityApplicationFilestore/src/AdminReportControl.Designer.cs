namespace Connectivity.Application.FilestoreConsole
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// The report view for (justifiably) uninitialized admin tool root.
    /// </summary>
    public sealed class AdminReportControl : UserControl, Explorer.Framework.IExplorerControl
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container components = null;

        private Panel m_panelMainAdminView;
        private ViewReportHeader m_viewReportHeader;
        private Label m_vaultCountVal;
        private Label m_vaultCountProp;
        private Label m_totalFilestoreSizeVal;
        private Label m_totalFilestoreSizeProp;
        private Panel m_panelHeaderLine;
        private Label m_footnote;
        private Label m_vaultEnabledCountVal;
        private Label m_vaultEnabledCountProp;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel m_panelSeparatorLine2;
        private Panel m_panelSeparatorLine1;
        private Panel panel1;
        private Label m_admsProp;
        private Label m_admsVal;
        private AdminTool m_adminNode;

        private AdminTool AdminToolNode => m_adminNode;

        private MasterVault MasterVaultNode
        {
            get
            {
                if (this.AdminToolNode != null)
                {
                    return this.AdminToolNode.MasterVault;
                }

                return null;
            }
        }

        /// <summary>
        /// Initializes a new instance of the AdminReportControl class.
        /// </summary>
        public AdminReportControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AdminReportControl));
            this.m_panelMainAdminView = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.m_panelSeparatorLine2 = new System.Windows.Forms.Panel();
            this.m_totalFilestoreSizeVal = new System.Windows.Forms.Label();
            this.m_panelSeparatorLine1 = new System.Windows.Forms.Panel();
            this.m_vaultEnabledCountVal = new System.Windows.Forms.Label();
            this.m_totalFilestoreSizeProp = new System.Windows.Forms.Label();
            this.m_vaultCountVal = new System.Windows.Forms.Label();
            this.m_vaultCountProp = new System.Windows.Forms.Label();
            this.m_vaultEnabledCountProp = new System.Windows.Forms.Label();
            this.m_footnote = new System.Windows.Forms.Label();
            this.m_panelHeaderLine = new System.Windows.Forms.Panel();
            this.m_viewReportHeader = new ViewReportHeader();
            this.panel1 = new System.Windows.Forms.Panel();
            this.m_admsProp = new System.Windows.Forms.Label();
            this.m_admsVal = new System.Windows.Forms.Label();
            this.m_panelMainAdminView.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelMainAdminView
            // 
            resources.ApplyResources(this.m_panelMainAdminView, "m_panelMainAdminView");
            this.m_panelMainAdminView.Controls.Add(this.tableLayoutPanel1);
            this.m_panelMainAdminView.Controls.Add(this.m_footnote);
            this.m_panelMainAdminView.Name = "m_panelMainAdminView";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_panelSeparatorLine2, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.m_totalFilestoreSizeVal, 1, 6);
            this.tableLayoutPanel1.Controls.Add(this.m_panelSeparatorLine1, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_vaultEnabledCountVal, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_totalFilestoreSizeProp, 0, 6);
            this.tableLayoutPanel1.Controls.Add(this.m_vaultCountVal, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_vaultCountProp, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_vaultEnabledCountProp, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_admsProp, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_admsVal, 1, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // m_panelSeparatorLine2
            // 
            resources.ApplyResources(this.m_panelSeparatorLine2, "m_panelSeparatorLine2");
            this.m_panelSeparatorLine2.BackColor = System.Drawing.SystemColors.Control;
            this.tableLayoutPanel1.SetColumnSpan(this.m_panelSeparatorLine2, 2);
            this.m_panelSeparatorLine2.Name = "m_panelSeparatorLine2";
            // 
            // m_totalFilestoreSizeVal
            // 
            resources.ApplyResources(this.m_totalFilestoreSizeVal, "m_totalFilestoreSizeVal");
            this.m_totalFilestoreSizeVal.Name = "m_totalFilestoreSizeVal";
            // 
            // m_panelSeparatorLine1
            // 
            resources.ApplyResources(this.m_panelSeparatorLine1, "m_panelSeparatorLine1");
            this.m_panelSeparatorLine1.BackColor = System.Drawing.SystemColors.Control;
            this.tableLayoutPanel1.SetColumnSpan(this.m_panelSeparatorLine1, 2);
            this.m_panelSeparatorLine1.Name = "m_panelSeparatorLine1";
            // 
            // m_vaultEnabledCountVal
            // 
            resources.ApplyResources(this.m_vaultEnabledCountVal, "m_vaultEnabledCountVal");
            this.m_vaultEnabledCountVal.Name = "m_vaultEnabledCountVal";
            // 
            // m_totalFilestoreSizeProp
            // 
            resources.ApplyResources(this.m_totalFilestoreSizeProp, "m_totalFilestoreSizeProp");
            this.m_totalFilestoreSizeProp.Name = "m_totalFilestoreSizeProp";
            // 
            // m_vaultCountVal
            // 
            resources.ApplyResources(this.m_vaultCountVal, "m_vaultCountVal");
            this.m_vaultCountVal.Name = "m_vaultCountVal";
            // 
            // m_vaultCountProp
            // 
            resources.ApplyResources(this.m_vaultCountProp, "m_vaultCountProp");
            this.m_vaultCountProp.Name = "m_vaultCountProp";
            // 
            // m_vaultEnabledCountProp
            // 
            resources.ApplyResources(this.m_vaultEnabledCountProp, "m_vaultEnabledCountProp");
            this.m_vaultEnabledCountProp.Name = "m_vaultEnabledCountProp";
            // 
            // m_footnote
            // 
            resources.ApplyResources(this.m_footnote, "m_footnote");
            this.m_footnote.Name = "m_footnote";
            // 
            // m_panelHeaderLine
            // 
            resources.ApplyResources(this.m_panelHeaderLine, "m_panelHeaderLine");
            this.m_panelHeaderLine.BackColor = System.Drawing.SystemColors.Control;
            this.m_panelHeaderLine.Name = "m_panelHeaderLine";
            // 
            // m_viewReportHeader
            // 
            resources.ApplyResources(this.m_viewReportHeader, "m_viewReportHeader");
            this.m_viewReportHeader.BackColor = System.Drawing.SystemColors.Window;
            this.m_viewReportHeader.HeaderName = "";
            this.m_viewReportHeader.Image = null;
            this.m_viewReportHeader.Name = "m_viewReportHeader";
            this.m_viewReportHeader.SubHeader = "";
            // 
            // panel1
            // 
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
            this.panel1.Name = "panel1";
            // 
            // m_admsProp
            // 
            resources.ApplyResources(this.m_admsProp, "m_admsProp");
            this.m_admsProp.Name = "m_admsProp";
            // 
            // m_admsVal
            // 
            resources.ApplyResources(this.m_admsVal, "m_admsVal");
            this.m_admsVal.Name = "m_admsVal";
            // 
            // AdminReportControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.m_panelHeaderLine);
            this.Controls.Add(this.m_panelMainAdminView);
            this.Controls.Add(this.m_viewReportHeader);
            this.Name = "AdminReportControl";
            this.m_panelMainAdminView.ResumeLayout(false);
            this.m_panelMainAdminView.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region IExplorerControl interface implementation

        void Explorer.Framework.IExplorerControl.Activate(Explorer.Framework.IExplorerObject activator)
        {
            try
            {
                this.PopulateView(activator);
            }
            catch (Exception ex)
            {
                Connectivity.ClientShared.VaultManager.ManagerMessageBox.Show(ex);
            }
        }

        void Explorer.Framework.IExplorerControl.Deactivate()
        {
            m_adminNode = null;
        }

        /// <summary>
        /// Gets the command providers.
        /// </summary>
        public Explorer.Framework.CommandProviderSet CommandProviders => null;

        Control Explorer.Framework.IExplorerControl.Control => this;

        /// <summary>
        /// Gets the customizer.
        /// </summary>
        public Explorer.Framework.ICustomizer Customizer => null;

        Explorer.Framework.ISelectionProvider Explorer.Framework.IExplorerControl.SelectionProvider => null;

        Explorer.Framework.ExplorerSelectionSet Explorer.Framework.IExplorerControl.SelectionSet => null;

        void Explorer.Framework.IExplorerControl.SetSelection(Explorer.Framework.IExplorerObject selection, Explorer.Framework.SetSelectionCallback callback)
        {
        }
        #endregion

        /// <summary>
        /// Refresh
        /// </summary>
        public override void Refresh()
        {
            try
            {
                this.PopulateView(this.AdminToolNode);
            }
            catch (Exception ex)
            {
                Connectivity.ClientShared.VaultManager.ManagerMessageBox.Show(ex);
            }
        }

        #region private methods

        private void PopulateView(Explorer.Framework.IExplorerObject treeNode)
        {
            m_adminNode = treeNode as AdminTool;
            if (m_adminNode == null)
            {
                return;
            }

            if (!SecurityService.IsSignedIn)
            {
                m_viewReportHeader.Visible = false;
                m_panelHeaderLine.Visible = false;
                m_panelMainAdminView.Visible = false;

                return;
            }

            try
            {
                m_viewReportHeader.Visible = true;
                m_panelHeaderLine.Visible = true;

                m_viewReportHeader.HeaderName = Strings.adminToolReportNameProp;
                m_viewReportHeader.Image = Explorer.Framework.FrameworkImages.GetImage(Explorer.Framework.FrameworkImages.ImageIds32.Admin);
                m_viewReportHeader.SubHeader = FilestoreConsole.ConfigUtil.Instance.SiteReportHeader;

                m_admsVal.Text = Server.Common.Util.LocalSiteConfiguration.Instance.DataManager.Uri;
                m_vaultCountVal.Text = this.MasterVaultNode.ChildrenCount.ToString();
                m_vaultEnabledCountVal.Text = this.MasterVaultNode.VaultEnabledCount.ToString();

                long totalSize = MasterVaultNode.TotalFilestoreSize;
                m_totalFilestoreSizeVal.Text = ConversionUtil.ConvertBytes(totalSize);

                m_footnote.Visible = MasterVaultNode.HasLegacyVaults;
                m_panelMainAdminView.Visible = true;
            }
            catch (Exception ex)
            {
                m_panelMainAdminView.Visible = false;
                Connectivity.ClientShared.VaultManager.ManagerMessageBox.Show(ex);
            }
        }

        #endregion
    }
}
