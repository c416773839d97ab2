/*
 * Shows a license file in a read-only rich text box. The constructor builds the path from the
 * parent of the startup folder plus a file name from resources, and Load reads that file. Any load
 * error is reported through ManagerMessageBox. Clicked links that parse as absolute URIs are
 * opened with IExplore.exe.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Application.VaultBase;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
   
	public class LicenseForm : ExplorerDialog
	{ 
		public const char VIRTUAL_PATH_DELIMETER='/';
		public const char PHYSICAL_PATH_DELIMETER='\\';
		public const string VIRTUAL_PATH_DELIMETER_AS_STRING=@"/";
		public const string PHYSICAL_PATH_DELIMETER_AS_STRING=@"\";

		private System.Windows.Forms.RichTextBox m_license;
		private System.Windows.Forms.Button m_closeButton;		
		private string m_filename;
		private System.ComponentModel.Container components = null;
		
		public LicenseForm()
		{  
            m_filename = System.Windows.Forms.Application.StartupPath;

            // For "C:\App\bin" the index is 6, so the path becomes "C:\App"; with no backslash, or
            // one at position 0, the path is kept whole.
            int index = m_filename.LastIndexOf(PHYSICAL_PATH_DELIMETER_AS_STRING);
            if (index > 0)
            {
                m_filename = m_filename.Substring(0, index);
            }

            m_filename = m_filename + PHYSICAL_PATH_DELIMETER + Resource.ResourceUtil.GetString("licensefilePath");
            InitializeComponent();
		
		}
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LicenseForm));
            this.m_license = new System.Windows.Forms.RichTextBox();
            this.m_closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // license
            // 
            resources.ApplyResources(this.m_license, "m_license");
            this.m_license.AutoWordSelection = true;
            this.m_license.BackColor = System.Drawing.SystemColors.InactiveBorder;
            this.m_license.Name = "m_license";
            this.m_license.ReadOnly = true;
            this.m_license.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.m_license_LinkClicked);
            // 
            // closeButton
            // 
            resources.ApplyResources(this.m_closeButton, "m_closeButton");
            this.m_closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_closeButton.Name = "m_closeButton";
            // 
            // LicenseForm
            // 
            this.AcceptButton = this.m_closeButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.m_closeButton;
            this.Controls.Add(this.m_closeButton);
            this.Controls.Add(this.m_license);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
            this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "LicenseForm";
            this.PersistLocation = true;
            this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.Load += new System.EventHandler(this.LicenseForm_Load);
            this.ResumeLayout(false);

        }
		#endregion
        #region event handlers
				
		private void LicenseForm_Load(object sender, System.EventArgs e)
		{  
			try 
			{
				if(m_filename!= null)
				{
					// LoadFile with only a path reads the file as RTF; a missing file or non-RTF
					// content throws and is reported by the catch, so the dialog still opens.
					m_license.LoadFile(m_filename);
				}
			}
			catch(Exception ex)
			{
				ManagerMessageBox.Show(ex);
			}
		}
		 
		private void m_license_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			Uri link;
			// Link text that is not an absolute URI is ignored.
			if (!Uri.TryCreate(e.LinkText, UriKind.Absolute, out link))
			{
				return;
			}
		  	System.Diagnostics.Process.Start("IExplore.exe",link.AbsoluteUri); 
		}
		#endregion
	}
}
