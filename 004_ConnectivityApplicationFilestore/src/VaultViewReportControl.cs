/*
 * Shows a read-only report for one vault in an explorer pane. At the top is a header with the
 * vault name and a site subheader. Below it is either a table of creation date, creator, root
 * path, filestore count and filestore size, or a panel with a warning message. Activate fills the
 * view from the object it is given. Refresh reloads the vault that view stored and fills the view
 * again. Deactivate drops that vault. Any error that reaches Activate or Refresh is shown in a
 * message box.
 */
namespace Connectivity.Application.FilestoreConsole
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	using Connectivity.Explorer.Framework;
	using Connectivity.ClientShared.VaultManager;
	using Connectivity.Core.Exceptions;

	/// <summary>
	/// Summary description for VaultViewReportControl.
	/// </summary>
	public sealed class VaultViewReportControl : UserControl, IExplorerControl
	{
		private Container components;
		private ViewReportHeader m_viewReportHeader;
		private Panel m_panelErrorView;
		private Label m_errorMessage;
		private Label m_createdByVal;
		private Label m_createdByProp;
		private Label m_filestoreVal;
		private Label m_filestoreProp;
		private Label m_filestoreSizeVal;
		private Label m_filestoreSizeProp;
		private Label m_createdDateProp;
		private Label m_createdDateVal;
		private Panel m_panelMainVaultView;
		private Panel m_panelHeaderLine;
		private TableLayoutPanel tableLayoutPanel1;
		private Panel m_panelSeparatorLine3;
		private Panel m_panelSeparatorLine2;
		private Panel m_panelSeparatorLine1;
		private Panel m_panelSeparatorLine9;
		private Panel panel1;
		private Label m_filestoreNumProp;
		private Label m_filestoreNumVal;

		/// <summary>
		/// The vault shown last; Refresh rereads it, so it must be set by an earlier Activate.
		/// </summary>
		private Vault m_vault;
		private Vault VaultNode
		{
			get { return m_vault; }
			set { m_vault = value; }
		}

		public VaultViewReportControl()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region System Generated Code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VaultViewReportControl));
			this.m_panelMainVaultView = new System.Windows.Forms.Panel();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.panel1 = new System.Windows.Forms.Panel();
			this.m_panelSeparatorLine9 = new System.Windows.Forms.Panel();
			this.m_filestoreVal = new System.Windows.Forms.Label();
			this.m_filestoreSizeVal = new System.Windows.Forms.Label();
			this.m_createdByVal = new System.Windows.Forms.Label();
			this.m_panelSeparatorLine3 = new System.Windows.Forms.Panel();
			this.m_createdDateVal = new System.Windows.Forms.Label();
			this.m_panelSeparatorLine2 = new System.Windows.Forms.Panel();
			this.m_panelSeparatorLine1 = new System.Windows.Forms.Panel();
			this.m_createdDateProp = new System.Windows.Forms.Label();
			this.m_createdByProp = new System.Windows.Forms.Label();
			this.m_filestoreProp = new System.Windows.Forms.Label();
			this.m_filestoreSizeProp = new System.Windows.Forms.Label();
			this.m_panelErrorView = new System.Windows.Forms.Panel();
			this.m_errorMessage = new System.Windows.Forms.Label();
			this.m_panelHeaderLine = new System.Windows.Forms.Panel();
			this.m_viewReportHeader = new Connectivity.Application.FilestoreConsole.ViewReportHeader();
			this.m_filestoreNumProp = new System.Windows.Forms.Label();
			this.m_filestoreNumVal = new System.Windows.Forms.Label();
			this.m_panelMainVaultView.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.m_panelErrorView.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_panelMainVaultView
			// 
			resources.ApplyResources(this.m_panelMainVaultView, "m_panelMainVaultView");
			this.m_panelMainVaultView.Controls.Add(this.tableLayoutPanel1);
			this.m_panelMainVaultView.Name = "m_panelMainVaultView";
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 9);
			this.tableLayoutPanel1.Controls.Add(this.m_panelSeparatorLine9, 0, 7);
			this.tableLayoutPanel1.Controls.Add(this.m_filestoreVal, 1, 4);
			this.tableLayoutPanel1.Controls.Add(this.m_filestoreSizeVal, 1, 8);
			this.tableLayoutPanel1.Controls.Add(this.m_createdByVal, 1, 2);
			this.tableLayoutPanel1.Controls.Add(this.m_panelSeparatorLine3, 0, 5);
			this.tableLayoutPanel1.Controls.Add(this.m_createdDateVal, 1, 0);
			this.tableLayoutPanel1.Controls.Add(this.m_panelSeparatorLine2, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.m_panelSeparatorLine1, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.m_createdDateProp, 0, 0);
			this.tableLayoutPanel1.Controls.Add(this.m_createdByProp, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.m_filestoreProp, 0, 4);
			this.tableLayoutPanel1.Controls.Add(this.m_filestoreSizeProp, 0, 8);
			this.tableLayoutPanel1.Controls.Add(this.m_filestoreNumProp, 0, 6);
			this.tableLayoutPanel1.Controls.Add(this.m_filestoreNumVal, 1, 6);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// panel1
			// 
			resources.ApplyResources(this.panel1, "panel1");
			this.panel1.BackColor = System.Drawing.SystemColors.Control;
			this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
			this.panel1.Name = "panel1";
			// 
			// m_panelSeparatorLine9
			// 
			resources.ApplyResources(this.m_panelSeparatorLine9, "m_panelSeparatorLine9");
			this.m_panelSeparatorLine9.BackColor = System.Drawing.SystemColors.Control;
			this.tableLayoutPanel1.SetColumnSpan(this.m_panelSeparatorLine9, 2);
			this.m_panelSeparatorLine9.Name = "m_panelSeparatorLine9";
			// 
			// m_filestoreVal
			// 
			resources.ApplyResources(this.m_filestoreVal, "m_filestoreVal");
			this.m_filestoreVal.Name = "m_filestoreVal";
			this.m_filestoreVal.UseMnemonic = false;
			// 
			// m_filestoreSizeVal
			// 
			resources.ApplyResources(this.m_filestoreSizeVal, "m_filestoreSizeVal");
			this.m_filestoreSizeVal.Name = "m_filestoreSizeVal";
			// 
			// m_createdByVal
			// 
			resources.ApplyResources(this.m_createdByVal, "m_createdByVal");
			this.m_createdByVal.Name = "m_createdByVal";
			this.m_createdByVal.UseMnemonic = false;
			// 
			// m_panelSeparatorLine3
			// 
			resources.ApplyResources(this.m_panelSeparatorLine3, "m_panelSeparatorLine3");
			this.m_panelSeparatorLine3.BackColor = System.Drawing.SystemColors.Control;
			this.tableLayoutPanel1.SetColumnSpan(this.m_panelSeparatorLine3, 2);
			this.m_panelSeparatorLine3.Name = "m_panelSeparatorLine3";
			// 
			// m_createdDateVal
			// 
			resources.ApplyResources(this.m_createdDateVal, "m_createdDateVal");
			this.m_createdDateVal.Name = "m_createdDateVal";
			// 
			// m_panelSeparatorLine2
			// 
			resources.ApplyResources(this.m_panelSeparatorLine2, "m_panelSeparatorLine2");
			this.m_panelSeparatorLine2.BackColor = System.Drawing.SystemColors.Control;
			this.tableLayoutPanel1.SetColumnSpan(this.m_panelSeparatorLine2, 2);
			this.m_panelSeparatorLine2.Name = "m_panelSeparatorLine2";
			// 
			// m_panelSeparatorLine1
			// 
			resources.ApplyResources(this.m_panelSeparatorLine1, "m_panelSeparatorLine1");
			this.m_panelSeparatorLine1.BackColor = System.Drawing.SystemColors.Control;
			this.tableLayoutPanel1.SetColumnSpan(this.m_panelSeparatorLine1, 2);
			this.m_panelSeparatorLine1.Name = "m_panelSeparatorLine1";
			// 
			// m_createdDateProp
			// 
			resources.ApplyResources(this.m_createdDateProp, "m_createdDateProp");
			this.m_createdDateProp.Name = "m_createdDateProp";
			// 
			// m_createdByProp
			// 
			resources.ApplyResources(this.m_createdByProp, "m_createdByProp");
			this.m_createdByProp.Name = "m_createdByProp";
			// 
			// m_filestoreProp
			// 
			resources.ApplyResources(this.m_filestoreProp, "m_filestoreProp");
			this.m_filestoreProp.Name = "m_filestoreProp";
			// 
			// m_filestoreSizeProp
			// 
			resources.ApplyResources(this.m_filestoreSizeProp, "m_filestoreSizeProp");
			this.m_filestoreSizeProp.Name = "m_filestoreSizeProp";
			// 
			// m_panelErrorView
			// 
			resources.ApplyResources(this.m_panelErrorView, "m_panelErrorView");
			this.m_panelErrorView.Controls.Add(this.m_errorMessage);
			this.m_panelErrorView.Name = "m_panelErrorView";
			// 
			// m_errorMessage
			// 
			resources.ApplyResources(this.m_errorMessage, "m_errorMessage");
			this.m_errorMessage.Name = "m_errorMessage";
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
			// m_filestoreNumProp
			// 
			resources.ApplyResources(this.m_filestoreNumProp, "m_filestoreNumProp");
			this.m_filestoreNumProp.Name = "m_filestoreNumProp";
			// 
			// m_filestoreNumVal
			// 
			resources.ApplyResources(this.m_filestoreNumVal, "m_filestoreNumVal");
			this.m_filestoreNumVal.Name = "m_filestoreNumVal";
			// 
			// VaultViewReportControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Window;
			this.Controls.Add(this.m_panelHeaderLine);
			this.Controls.Add(this.m_viewReportHeader);
			this.Controls.Add(this.m_panelMainVaultView);
			this.Controls.Add(this.m_panelErrorView);
			this.Name = "VaultViewReportControl";
			this.m_panelMainVaultView.ResumeLayout(false);
			this.m_panelMainVaultView.PerformLayout();
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.m_panelErrorView.ResumeLayout(false);
			this.m_panelErrorView.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region IExplorerControl Members

		void IExplorerControl.Activate(IExplorerObject activator)
		{
			try
			{
				// Scrolling back to the origin makes each newly activated report start at the top.
				VerticalScroll.Value = 0;
				HorizontalScroll.Value = 0;
				PopulateView(activator);
			}
			catch(Exception ex)
			{
				ManagerMessageBox.Show(ex);
			}
		}

		void IExplorerControl.Deactivate()
		{
			// After this, Refresh has no vault to reload until Activate runs again.
			VaultNode = null;
		}

		/// <summary>
		/// This view offers no commands, customizer or selection, so these members return null and
		/// SetSelection does nothing.
		/// </summary>
		public CommandProviderSet CommandProviders
		{
			get { return null; }
		}

		Control IExplorerControl.Control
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
			// Nothing to do here
		}

		public override void Refresh()
		{
			try
			{
				// Reloads the vault's state before PopulateView reads its values again.
				VaultNode.RefreshState();
				PopulateView(VaultNode);
			}
			catch(Exception ex)
			{
				ManagerMessageBox.Show(ex);
			}
		}

		#endregion

		private void PopulateView(IExplorerObject treeNode)
		{
			// An object that is not a Vault sets VaultNode to null and returns, leaving the
			// display as it was.
			VaultNode = treeNode as Vault;
			if (VaultNode == null) return;

			// When not signed in, the header and both panels are hidden, so the control shows
			// blank.
			if(!SecurityService.IsSignedIn)
			{
				m_viewReportHeader.Visible = false;
				m_panelHeaderLine.Visible = false;
				m_panelErrorView.Visible = false;
				m_panelMainVaultView.Visible = false;
				return;
			}

			// The four checks run in order and the first that fails picks the warning text. Only a
			// vault that passes all four fills the table.
			try
			{
				m_viewReportHeader.Visible = true;
				m_panelHeaderLine.Visible = true;
				m_viewReportHeader.HeaderName = VaultNode.Name;
				m_viewReportHeader.SubHeader	= ConfigUtil.Instance.SiteReportHeader;

				// check if the vault db is accessible.
				if(!VaultNode.DoesDbExist)
				{
					m_viewReportHeader.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
					m_errorMessage.Text = Resource.ResourceUtil.GetString("dbDoesNotExistsProp");
					m_panelMainVaultView.Visible = false;
					m_panelErrorView.Visible = true;
				}
				else if(VaultNode.IsLegacy)
				{
					m_viewReportHeader.Image = System.Drawing.SystemIcons.Warning.ToBitmap();
					m_errorMessage.Text = Resource.ResourceUtil.GetString("legacyVaultMsgProp");
					m_panelMainVaultView.Visible = false;
					m_panelErrorView.Visible = true;
				}
				else if(!VaultNode.KnowledgeVaultObject.IndexingEnabled)
				{
					m_viewReportHeader.Image = FrameworkImages.GetImage(FrameworkImages.ImageIds32.WarningOverlay);
					m_errorMessage.Text = Resource.ResourceUtil.GetString("vaultDisableOnAdmsMsgProp");
					m_panelMainVaultView.Visible = false;
					m_panelErrorView.Visible = true;
				}
				else if(!VaultNode.IsVaultEnabled)
				{
					m_viewReportHeader.Image = FrameworkImages.GetImage(FrameworkImages.ImageIds32.WarningOverlay);
					m_errorMessage.Text = Resource.ResourceUtil.GetString("vaultDisableMsgProp");
					m_panelMainVaultView.Visible = false;
					m_panelErrorView.Visible = true;
				}
				else
				{
					m_viewReportHeader.Image = FrameworkImages.GetImage(FrameworkImages.ImageIds32.SiteNode);
					m_createdDateVal.Text = VaultNode.CreatedDate;
					m_createdByVal.Text = VaultNode.CreatedBy;
					m_filestoreVal.Text = VaultNode.NTFSRoot;
					// Equal counts show one number, for example 3. Counts of local 2 and total 3
					// show "2 / 3".
					m_filestoreNumVal.Text = VaultNode.TotalFilestoreCount == VaultNode.LocalFilestoreCount
						? VaultNode.LocalFilestoreCount.ToString()
						: string.Format("{0} / {1}", VaultNode.LocalFilestoreCount, VaultNode.TotalFilestoreCount);
					// Sizes follow the same rule as counts, with each byte value formatted by
					// ConvertBytes.
					m_filestoreSizeVal.Text = VaultNode.TotalFilestoreSize == VaultNode.LocalFilestoreSize
						? ConversionUtil.ConvertBytes(VaultNode.LocalFilestoreSize)
						: string.Format("{0} / {1}", ConversionUtil.ConvertBytes(VaultNode.LocalFilestoreSize), ConversionUtil.ConvertBytes(VaultNode.TotalFilestoreSize));
					m_panelMainVaultView.Visible = true;
					m_panelErrorView.Visible = false;
				}
			}
			catch(EncodableException ex)
			{
				// The header stays visible, both panels are hidden, and the exception is shown
				// here and not passed on.
				m_panelMainVaultView.Visible = false;
				m_panelErrorView.Visible = false;
				ManagerMessageBox.Show(ex);
			}
			catch(Exception)
			{
				// Other errors hide both panels and are rethrown to Activate or Refresh, which
				// show them.
				m_panelMainVaultView.Visible = false;
				m_panelErrorView.Visible = false;
				throw;
			}
		}

	}
}
