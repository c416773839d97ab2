/*
 * Shows a summary report for a MasterVault node: the vault count, how many vaults are enabled, the
 * total filestore size, and a footnote when legacy vaults exist. Activate and Refresh both call
 * PopulateView, which stores the node, checks sign-in and fills the labels. Deactivate clears the
 * stored node. Errors are shown in a message box rather than thrown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Connectivity.Explorer.Framework;
using Connectivity.ClientShared.VaultManager;


namespace Connectivity.Application.FilestoreConsole
{
	#region Class Declaration
	public sealed class MasterVaultViewReportControl : System.Windows.Forms.UserControl,	
		IExplorerControl
	{
		#region Instance Fields
		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Panel m_panelMainMasterVaultView;
        private ViewReportHeader m_viewReportHeader;
        private System.Windows.Forms.Label m_vaultCountVal;
        private System.Windows.Forms.Label m_vaultCountProp;
        private System.Windows.Forms.Label m_totalFilestoreSizeVal;
        private System.Windows.Forms.Label m_totalFilestoreSizeProp;
        private System.Windows.Forms.Panel m_panelHeaderLine;
        private System.Windows.Forms.Label m_footnote;
        private System.Windows.Forms.Label m_vaultEnabledCountVal;
        private System.Windows.Forms.Label m_vaultEnabledCountProp;
        /// <summary>
        /// Rows hold the vault count (0), a separator (1), the enabled count (2), a separator (3)
        /// and the total size (4), with captions in column 0 and values in column 1.
        /// </summary>
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel m_panelSeparatorLine2;
        private System.Windows.Forms.Panel m_panelSeparatorLine1;
		/// <summary>
		/// The node last passed to PopulateView, which Refresh reuses.
		/// </summary>
		private MasterVault m_masterVault;		
		#endregion Instance Fields

		#region Instace properties
		private	MasterVault MasterVaultNode {get{ return m_masterVault; } 
                                             set { m_masterVault = value; }}

		#endregion
		#region Constructors
 		public MasterVaultViewReportControl()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

		}
		#endregion

		#region Protected Methods
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region Windows Form Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MasterVaultViewReportControl));
            this.m_panelMainMasterVaultView = new System.Windows.Forms.Panel();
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
            this.m_panelMainMasterVaultView.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_panelMainMasterVaultView
            // 
            resources.ApplyResources(this.m_panelMainMasterVaultView, "m_panelMainMasterVaultView");
            this.m_panelMainMasterVaultView.Controls.Add(this.tableLayoutPanel1);
            this.m_panelMainMasterVaultView.Controls.Add(this.m_footnote);
            this.m_panelMainMasterVaultView.Name = "m_panelMainMasterVaultView";
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.m_panelSeparatorLine2, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_totalFilestoreSizeVal, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_panelSeparatorLine1, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_vaultEnabledCountVal, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_totalFilestoreSizeProp, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_vaultCountVal, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_vaultCountProp, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_vaultEnabledCountProp, 0, 2);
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
            // MasterVaultViewReportControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.m_panelHeaderLine);
            this.Controls.Add(this.m_panelMainMasterVaultView);
            this.Controls.Add(this.m_viewReportHeader);
            this.Name = "MasterVaultViewReportControl";
            this.m_panelMainMasterVaultView.ResumeLayout(false);
            this.m_panelMainMasterVaultView.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region IExplorerControl Members

        /// <summary>
        /// The outer catch also covers the sign-in check in PopulateView, which sits outside
        /// PopulateView's own try.
        /// </summary>
        void IExplorerControl.Activate(IExplorerObject activator)
        {
            try
            {
                PopulateView(activator);
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
            }
        }

        void IExplorerControl.Deactivate()
        {
            MasterVaultNode = null;
        }

        public CommandProviderSet CommandProviders
        {
            get { return null; }
        }

        System.Windows.Forms.Control IExplorerControl.Control
        {
            get { return this; }
        }

        public ICustomizer Customizer
        {
            get { return null; }
        }

        ISelectionProvider IExplorerControl.SelectionProvider
        {
            get { return null; }
        }

        ExplorerSelectionSet IExplorerControl.SelectionSet
        {
            get { return null; }
        }

        void IExplorerControl.SetSelection(IExplorerObject selection, SetSelectionCallback callback)
        {
        }

        #endregion

        /// <summary>
        /// After Deactivate the stored node is null, so PopulateView returns at once and the labels
        /// keep their last values.
        /// </summary>
        public override void Refresh()
        {
            try
            {
                PopulateView(MasterVaultNode);
            }
            catch (Exception ex)
            {
                ManagerMessageBox.Show(ex);
            }
        }

        #region Private Methods
        /// <summary>
        /// The node is stored before the type check, so an argument that is not a MasterVault
        /// clears the remembered node and returns without touching the labels.
        /// </summary>
        private void PopulateView(IExplorerObject treeNode)
        {
            MasterVaultNode = treeNode as MasterVault;

            if(MasterVaultNode == null)
                return;

            if (!SecurityService.IsSignedIn)
            {
                // not signed to the Site  --> don't show any data
                m_viewReportHeader.Visible = false;
                m_panelHeaderLine.Visible = false;

                // Hiding the main panel as well keeps figures from an earlier signed-in view off
                // the screen.
                m_panelMainMasterVaultView.Visible = false;
                return;
            }

            try
            {
                m_viewReportHeader.Visible = true;
                m_panelHeaderLine.Visible = true;
                m_viewReportHeader.HeaderName = MasterVaultNode.Name;
                m_viewReportHeader.Image = FrameworkImages.GetImage(FrameworkImages.ImageIds32.FilestoreConsoleSiteReport);

                m_viewReportHeader.SubHeader = ConfigUtil.Instance.SiteReportHeader;


                m_vaultCountVal.Text = MasterVaultNode.ChildrenCount.ToString();

                m_vaultEnabledCountVal.Text = MasterVaultNode.VaultEnabledCount.ToString();

                Int64 totalFilestoreSize = MasterVaultNode.TotalFilestoreSize;

                // The raw byte count is turned into display text by ConversionUtil.ConvertBytes.
                m_totalFilestoreSizeVal.Text = ConversionUtil.ConvertBytes(totalFilestoreSize);

                m_footnote.Visible = MasterVaultNode.HasLegacyVaults;

                m_panelMainMasterVaultView.Visible = true;
            }
            catch (Exception ex)
            {
                // On failure only the figures panel is hidden; the header filled above stays
                // visible.
                m_panelMainMasterVaultView.Visible = false;
                ManagerMessageBox.Show(ex);
            }
        }
        #endregion

    }
	#endregion Class Declaration
}
