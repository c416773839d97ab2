/*
 * Shows vault errors in a list box and echoes each message to ManagerMessageBox. Each public
 * constructor first runs the private one, which builds the controls, sets the caption and title,
 * and hides Cancel. It then writes a blank line and passes every element of an ArrayList or an
 * array to ListError. ListError looks up a format string by error code, falling back to code 0,
 * fills in the database and three info values, and adds the text to the list. CancelButtonVisible
 * moves the OK button between its designer position and Cancel's slot.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common.Admin;
using Connectivity.ClientShared.VaultManager;

namespace Connectivity.Application.FilestoreConsole
{
	public class ErrorListForm : ExplorerDialog
	{
		private System.Windows.Forms.ListBox m_errorsListBox;
		private System.Windows.Forms.Button m_okButton;
		private System.Windows.Forms.Label m_captionLabel;
		private System.Windows.Forms.Button m_cancelButton;
		private System.Windows.Forms.Button m_helpButton;
		/// <summary>
		/// The OK button's designer position, kept so it can be restored when Cancel is shown
		/// again.
		/// </summary>
		System.Drawing.Point m_okButtonDefaultLocation;
	

		private System.ComponentModel.Container components = null;

		public bool CancelButtonVisible
		{
			get
			{
				return m_cancelButton.Visible;
			}
			set
			{
				m_cancelButton.Visible = value;
				if (value == true)
				{
					m_okButton.Location = m_okButtonDefaultLocation;
				}
				else
				{
					// With Cancel hidden, OK takes its slot so no gap is left where Cancel was.
					m_okButton.Location = m_cancelButton.Location;
				}
			}
		}

		private ErrorListForm(string caption,string title)
		{
			InitializeComponent();
			Text = title;
			m_captionLabel.Text = caption;
			// Must be stored before CancelButtonVisible = false moves the OK button; in the other
			// order the Cancel slot would be saved as the default.
			m_okButtonDefaultLocation = m_okButton.Location;	
			CancelButtonVisible = false;
		}
		public ErrorListForm(ArrayList errors,string caption,string title):this(caption,title)
		{
			// The blank line separates this batch of messages from earlier output.
			ManagerMessageBox.WriteLine(string.Empty);
			ListErrors(errors);
		}
		public ErrorListForm(VaultErrorObject[] errors,string caption,string title):this(caption,title)
		{
			ManagerMessageBox.WriteLine(string.Empty);
			ListErrors(errors);
		}

		void ListErrors(ArrayList errors)
		{
			if (errors == null)
			{
				return;
			}
			if (errors.Count == 0)
			{
				return;
			}
			IEnumerator e= errors.GetEnumerator();
			while(e.MoveNext())
			{
				// The 'as' cast turns any element that is not a VaultErrorObject into null, which
				// ListError skips.
				ListError(e.Current as VaultErrorObject);		
			}
		}

		void ListErrors(VaultErrorObject[] errors)
		{
			if (errors == null)
			{
				return;
			}
			if (errors.Length == 0)
			{
				return;
			}
			for (int i=0;i<errors.Length; i++)
			{
				ListError(errors[i]);
			}		
		}

		void ListError(VaultErrorObject error)
		{
			if (error == null)
			{
				return;
			}
			// For error code 42 the key is "VALIDATEMESSAGE:42"; a null result means there is no
			// specific text, so the generic code 0 text is used.
			string str=Resource.ResourceUtil.GetString("VALIDATEMESSAGE:"+error.ErrorCode.ToString(),true);
            
            if (str == null)
            {
                str = Resource.ResourceUtil.GetString("VALIDATEMESSAGE:0");
            }
           // Placeholders {0} to {3} get the database and the three info strings; a format that
           // uses fewer placeholders ignores the rest.
           string msg=string.Format(str, error.Database, error.Info1, error.Info2, error.Info3);            
           m_errorsListBox.Items.Add(msg);
           ManagerMessageBox.WriteLine(msg);
           // Supplemental text goes only to the message output, not to the list box.
           if(error.Supplimental != null)
           {
              ManagerMessageBox.WriteLine(error.Supplimental);
           }
          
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
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ErrorListForm));
			this.m_captionLabel = new System.Windows.Forms.Label();
			this.m_errorsListBox = new System.Windows.Forms.ListBox();
			this.m_okButton = new System.Windows.Forms.Button();
			this.m_cancelButton = new System.Windows.Forms.Button();
			this.m_helpButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// captionLabel
			// 
			resources.ApplyResources(this.m_captionLabel, "m_captionLabel");
			this.m_captionLabel.Name = "m_captionLabel";
			this.m_helpProviderDialog.SetShowHelp(this.m_captionLabel, ((bool)(resources.GetObject("m_captionLabel.ShowHelp"))));
			this.m_captionLabel.UseMnemonic = false;
			// 
			// errorsListBox
			// 
			resources.ApplyResources(this.m_errorsListBox, "m_errorsListBox");
			this.m_errorsListBox.Name = "m_errorsListBox";
			this.m_errorsListBox.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.m_helpProviderDialog.SetShowHelp(this.m_errorsListBox, ((bool)(resources.GetObject("m_errorsListBox.ShowHelp"))));
			// 
			// okButton
			// 
			resources.ApplyResources(this.m_okButton, "m_okButton");
			this.m_okButton.Name = "m_okButton";
			this.m_helpProviderDialog.SetShowHelp(this.m_okButton, ((bool)(resources.GetObject("m_okButton.ShowHelp"))));
			this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
			this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_cancelButton.Name = "m_cancelButton";
			this.m_helpProviderDialog.SetShowHelp(this.m_cancelButton, ((bool)(resources.GetObject("m_cancelButton.ShowHelp"))));
			this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
			// 
			// helpButton
			// 
			resources.ApplyResources(this.m_helpButton, "m_helpButton");
			this.m_helpProviderDialog.SetHelpKeyword(this.m_helpButton, ((string)(resources.GetObject("m_helpButton.HelpKeyword"))));
			this.m_helpProviderDialog.SetHelpNavigator(this.m_helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_helpButton.HelpNavigator"))));
			this.m_helpButton.Name = "m_helpButton";
			this.m_helpProviderDialog.SetShowHelp(this.m_helpButton, ((bool)(resources.GetObject("m_helpButton.ShowHelp"))));
			this.m_helpButton.Click += new System.EventHandler(this.m_helpButton_Click);
			// 
			// ErrorListForm
			// 
			this.AcceptButton = this.m_okButton;
			resources.ApplyResources(this, "$this");
			this.CancelButton = this.m_cancelButton;
			this.Controls.Add(this.m_helpButton);
			this.Controls.Add(this.m_cancelButton);
			this.Controls.Add(this.m_okButton);
			this.Controls.Add(this.m_errorsListBox);
			this.Controls.Add(this.m_captionLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Sizable;
			this.HelpKeyword = "ID_errorandwarninglist.htm";
			this.m_helpProviderDialog.SetHelpKeyword(this, ((string)(resources.GetObject("$this.HelpKeyword"))));
			this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.Name = "ErrorListForm";
			this.PersistLocation = true;
			this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ResumeLayout(false);

		}
		#endregion

		private void m_okButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.OK;
		}

		private void m_cancelButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
       private void m_helpButton_Click(object sender, System.EventArgs e)
       {
          this.ShowHelp();
       }
		
	}
	
}
