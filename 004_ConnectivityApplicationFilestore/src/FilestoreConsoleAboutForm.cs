using System;
using System.Windows.Forms;
using Connectivity.Explorer.Framework;
using Connectivity.Application.VaultBase;

namespace Connectivity.Application.FilestoreConsole
{
	public class FilestoreConsoleAboutForm : ExplorerDialog
	{
		private System.Windows.Forms.Button m_okBtn;
		private System.Windows.Forms.TextBox m_tradeMark;
		private System.Windows.Forms.Label m_programName;
		private System.Windows.Forms.Label m_copyRight;
		private System.Windows.Forms.PictureBox m_pictureBox;
        private Label m_label;
        private Label m_productInfo;
        private System.ComponentModel.Container components = null;

		public FilestoreConsoleAboutForm()
		{		
			InitializeComponent();
			// += appends to the text that InitializeComponent loaded from resources, so this line
			// must run after that call.
			m_productInfo.Text += String.Format(Resource.ResourceUtil.GetString("BuildFormat"), System.Windows.Forms.Application.ProductVersion);
			string branding = "";
			if (string.IsNullOrEmpty( branding ) == false)
			{
				m_productInfo.Text +=  System.Environment.NewLine;
				m_productInfo.Text += branding;
			}
            m_pictureBox.Image = Branding.Vault.Resources.AboutDialogImage_AVFS;
            Text = ApplicationClass.AboutBoxTitlePrefix+" "+ApplicationClass.GetApplicationName();
        
			m_programName.Text = ApplicationClass.GetApplicationTitle()	;
			m_tradeMark.Text = Branding.Vault.NotLocalized.GetTradeMark( Branding.Vault.VaultProduct.ECM );
			m_copyRight.Text = "Copyright © " + Server.Common.TimeConfig.CopyrightYears + " Example Software Ltd.";	

		}


		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Windows Form Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilestoreConsoleAboutForm));
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.m_okBtn = new System.Windows.Forms.Button();
            this.m_label = new System.Windows.Forms.Label();
            this.m_tradeMark = new System.Windows.Forms.TextBox();
            this.m_programName = new System.Windows.Forms.Label();
            this.m_copyRight = new System.Windows.Forms.Label();
            this.m_productInfo = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.SuspendLayout();
            resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_helpProviderDialog.SetShowHelp(this.m_pictureBox, ((bool)(resources.GetObject("m_pictureBox.ShowHelp"))));
            this.m_pictureBox.TabStop = false;
            // 
            // m_okBtn
            // 
            resources.ApplyResources(this.m_okBtn, "m_okBtn");
            this.m_okBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_okBtn.Name = "m_okBtn";
            this.m_helpProviderDialog.SetShowHelp(this.m_okBtn, ((bool)(resources.GetObject("m_okBtn.ShowHelp"))));
            // 
            // m_label
            // 
            resources.ApplyResources(this.m_label, "m_label");
            this.m_label.Name = "m_label";
            this.m_helpProviderDialog.SetShowHelp(this.m_label, ((bool)(resources.GetObject("m_label.ShowHelp"))));
            // 
            // m_tradeMark
            // 
            resources.ApplyResources(this.m_tradeMark, "m_tradeMark");
            this.m_tradeMark.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.m_tradeMark.ForeColor = System.Drawing.SystemColors.WindowText;
            this.m_tradeMark.Name = "m_tradeMark";
            this.m_tradeMark.ReadOnly = true;
            this.m_helpProviderDialog.SetShowHelp(this.m_tradeMark, ((bool)(resources.GetObject("m_tradeMark.ShowHelp"))));
            // 
            // m_programName
            // 
            resources.ApplyResources(this.m_programName, "m_programName");
            this.m_programName.Name = "m_programName";
            this.m_helpProviderDialog.SetShowHelp(this.m_programName, ((bool)(resources.GetObject("m_programName.ShowHelp"))));
            // 
            // m_copyRight
            // 
            resources.ApplyResources(this.m_copyRight, "m_copyRight");
            this.m_copyRight.Name = "m_copyRight";
            this.m_helpProviderDialog.SetShowHelp(this.m_copyRight, ((bool)(resources.GetObject("m_copyRight.ShowHelp"))));
            // 
            // m_productInfo
            // 
            resources.ApplyResources(this.m_productInfo, "m_productInfo");
            this.m_productInfo.Name = "m_productInfo";
            this.m_helpProviderDialog.SetShowHelp(this.m_productInfo, ((bool)(resources.GetObject("m_productInfo.ShowHelp"))));
            // 
            // FilestoreConsoleAboutForm
            // 
            this.AcceptButton = this.m_okBtn;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.m_okBtn;
            this.Controls.Add(this.m_productInfo);
            this.Controls.Add(this.m_copyRight);
            this.Controls.Add(this.m_programName);
            this.Controls.Add(this.m_tradeMark);
            this.Controls.Add(this.m_label);
            this.Controls.Add(this.m_okBtn);
            this.Controls.Add(this.m_pictureBox);
            this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "FilestoreConsoleAboutForm";
            this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

        private void license_Click(object sender, System.EventArgs e)
		{	  
			 Form  licenseForm =new LicenseForm();
			 // ShowDialog blocks until the license dialog closes.
			 licenseForm.ShowDialog();
		}

	}
}
