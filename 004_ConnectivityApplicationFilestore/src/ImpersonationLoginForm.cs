/*
 * Asks for the user name and password to impersonate; the caller's error message is shown at the
 * top. On load the boxes are filled from the stored impersonating user. Retry first checks the
 * fields (user name not empty and free of invalid characters, password present) and then checks
 * the credentials through ValidationUtil. It then saves the user through ConfigService and resets
 * ImpersonateUser's cached info. Only when every step succeeds does it show a success message and
 * close with OK. Typing in the user name box rechecks its characters at once, and typing a
 * password clears that box's error.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Connectivity.Common;
using Connectivity.Core.Objects;
using System.Text;
using System.IO;

namespace Connectivity.Application.FilestoreConsole
{
	public class ImpersonationLoginForm : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label m_errormessageLabel;
		private System.Windows.Forms.Label m_userLabel;
		private System.Windows.Forms.Label m_passLabel;
		private System.Windows.Forms.Button m_retryButton;
		private System.Windows.Forms.Button m_cancelButton;
		private System.ComponentModel.Container components = null;
        private TextBox m_tbUserName;
        private TextBox m_tbPassword;
        private Label m_lblinfoMessage;
        private Label m_lblMessagePrompt;
        private ExtendedErrorProvider m_errorProvider;
        /// <summary>
        /// Cache filled on first read of BasicInvalidChars.
        /// </summary>
        private string m_basicInvalidChars;

        /// <summary>
        /// Characters Not allowed to use as text for a Name 
        /// </summary>
        private string BasicInvalidChars
        {
            get
            {
                // Built when null or whitespace-only: the invalid path characters plus the path
                // and volume separators, which on Windows are ';' and ':'.
                if (m_basicInvalidChars == null || m_basicInvalidChars.Trim().Length == 0)
                {
                    StringBuilder invalidChars = new StringBuilder();
                    invalidChars.Append(Path.GetInvalidPathChars());
                    invalidChars.Append(Path.PathSeparator);
                    invalidChars.Append(Path.VolumeSeparatorChar);
                    m_basicInvalidChars = invalidChars.ToString();
                }
                return m_basicInvalidChars;
            }
        }
        
        public ImpersonationLoginForm(string errormessage)
		{
			InitializeComponent();
			m_errormessageLabel.Text = errormessage;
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImpersonationLoginForm));
            this.m_errormessageLabel = new System.Windows.Forms.Label();
            this.m_userLabel = new System.Windows.Forms.Label();
            this.m_passLabel = new System.Windows.Forms.Label();
            this.m_tbUserName = new System.Windows.Forms.TextBox();
            this.m_tbPassword = new System.Windows.Forms.TextBox();
            this.m_retryButton = new System.Windows.Forms.Button();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_lblinfoMessage = new System.Windows.Forms.Label();
            this.m_lblMessagePrompt = new System.Windows.Forms.Label();
            this.m_errorProvider = new Connectivity.Common.ExtendedErrorProvider();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // m_errormessageLabel
            // 
            resources.ApplyResources(this.m_errormessageLabel, "m_errormessageLabel");
            this.m_errormessageLabel.Name = "m_errormessageLabel";
            this.m_errormessageLabel.UseMnemonic = false;
            // 
            // m_userLabel
            // 
            resources.ApplyResources(this.m_userLabel, "m_userLabel");
            this.m_userLabel.Name = "m_userLabel";
            this.m_userLabel.UseMnemonic = false;
            // 
            // m_passLabel
            // 
            resources.ApplyResources(this.m_passLabel, "m_passLabel");
            this.m_passLabel.Name = "m_passLabel";
            this.m_passLabel.UseMnemonic = false;
            // 
            // m_tbUserName
            // 
            resources.ApplyResources(this.m_tbUserName, "m_tbUserName");
            this.m_tbUserName.Name = "m_tbUserName";
            this.m_tbUserName.TextChanged += new System.EventHandler(this.m_tbUserName_TextChanged);
            // 
            // m_tbPassword
            // 
            resources.ApplyResources(this.m_tbPassword, "m_tbPassword");
            this.m_tbPassword.Name = "m_tbPassword";
            this.m_tbPassword.TextChanged += new System.EventHandler(this.m_tbPassword_TextChanged);
            // 
            // m_retryButton
            // 
            resources.ApplyResources(this.m_retryButton, "m_retryButton");
            this.m_retryButton.Name = "m_retryButton";
            this.m_retryButton.Click += new System.EventHandler(this.m_retryButton_Click);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Click += new System.EventHandler(this.m_cancelButton_Click);
            // 
            // m_lblinfoMessage
            // 
            resources.ApplyResources(this.m_lblinfoMessage, "m_lblinfoMessage");
            this.m_lblinfoMessage.Name = "m_lblinfoMessage";
            this.m_lblinfoMessage.UseMnemonic = false;
            // 
            // m_lblMessagePrompt
            // 
            resources.ApplyResources(this.m_lblMessagePrompt, "m_lblMessagePrompt");
            this.m_lblMessagePrompt.Name = "m_lblMessagePrompt";
            this.m_lblMessagePrompt.UseMnemonic = false;
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // ImpersonationLoginForm
            // 
            this.AcceptButton = this.m_retryButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.m_lblMessagePrompt);
            this.Controls.Add(this.m_errormessageLabel);
            this.Controls.Add(this.m_lblinfoMessage);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_retryButton);
            this.Controls.Add(this.m_tbPassword);
            this.Controls.Add(this.m_tbUserName);
            this.Controls.Add(this.m_passLabel);
            this.Controls.Add(this.m_userLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImpersonationLoginForm";
            this.Load += new System.EventHandler(this.ImpersonationLoginForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion

		#region Event Handlers

      private bool UpdateServerSettings()
		  {
            // Any exception from saving is shown in a message box titled with the form's text, and
            // false stops the retry handler before its success message.
            bool retVal= true;
			try 
			{
				UpdateImpersonatingUser();
			} 
			catch (Exception ex) 
			{
				// show any error in execution
				MessageBox.Show(ex.Message,
					 Text,
					 MessageBoxButtons.OK,
					 MessageBoxIcon.Error);

				retVal = false;
			}
			return retVal;
		}

       private void UpdateImpersonatingUser()     
		{     	
			// collect credentials
			string username = m_tbUserName.Text.Trim();
			// The password is not trimmed, unlike the user name, so any leading or trailing spaces
			// stay part of it.
			string password = m_tbPassword.Text;	      
			try 
			{
                // The finally block resets ImpersonateUser's cached info whether saving succeeded
                // or threw; an exception still reaches UpdateServerSettings.
                ConfigService.SetImpersonatingUser( new ImpersonatingUser(username, password));			   			  
            } 
			finally 
			{
                ImpersonateUser.Instance.ResetUserInfo();				
			}   
		}    

        private bool ValidateImpersonationUser()
        {
            bool valid = true;

            // Validate Domain\Username & Password
            valid = (valid) & ValidationUtil.ValidateUserInput(m_errorProvider, m_tbUserName, ValidationChecks.ValidateNotEmpty | ValidationChecks.ValidateInvalidChars);
            // & rather than && means the password check still runs and marks its box even when the
            // user name check has failed.
            valid = (valid) & ValidationUtil.ValidateUserInput(m_errorProvider, m_tbPassword, ValidationChecks.ValidatePasswordNotEmpty);

            // Check any control failed the above validation
            if (valid == false)
            {
                // The credential check is skipped when a field check fails, so no login is tried
                // with empty or malformed input.
                return valid;
            }
            // Check username and password credentials are valid
            valid = (valid) & ValidationUtil.ValidateImpersonateUser(m_errorProvider, m_tbUserName, m_tbPassword);

            return valid;
        }

        /// <summary>
        /// Checks one box against the flags in this order: empty, invalid characters, then a test
        /// login. The first failing check sets the provider's error text and returns false, and any
        /// exception during the checks also yields false.
        /// </summary>
        private bool ValidateUserInput(TextBox control, ValidationChecks checks)
        {
            bool validateAll = true;

            try
            {
                // Clears the old mark first so a box that passes shows no stale error.
                m_errorProvider.SetError(control, null);

                if ((checks & ValidationChecks.ValidateNotEmpty) != 0)
                {
                    if (control.Text.Trim().Length == 0)
                    {
                        m_errorProvider.SetError(control, Resource.ResourceUtil.GetString("requiredValueProp"));
                        // validateAll is still true here, so this returns false.
                        return !validateAll;
                    }
                }

                if ((checks & ValidationChecks.ValidateInvalidChars) != 0)
                {
                    // Check for invalid chars
                    char[] invalidChars = BasicInvalidChars.ToCharArray();
                    string text = control.Text.Trim();

                    // For "a:b" on Windows, ':' is found at position 1 and that character is put
                    // into the error text.
                    int pos = text.IndexOfAny(invalidChars);
                    if (pos != -1)
                    {
                        m_errorProvider.SetError(control, Resource.ResourceUtil.Format("invalidCharacterProp", text[pos]));
                        return !validateAll;
                    }
                }

                // The test login reads both text boxes whatever control is passed, but the error
                // is attached to the passed control.
                if ((checks & ValidationChecks.ValidateImpersonateUserExists) != 0)
                {
                    // Validate that user exists
                    string username = m_tbUserName.Text.Trim();
                    string password = m_tbPassword.Text;
                    bool isValid = true;
                    try
                    {
                        // attempt user impersonation
                        ImpersonateUser.Instance.Login(username, password);
                    }
                    catch (Exception ex)
                    {
                        // The exception text replaces the caller's message in the top label.
                        m_errormessageLabel.Text = ex.Message;
                        isValid = false;
                    }
                    finally
                    {
                        // to avoid possibility of leaving a thread with an impersonated
                        // context unintentionally
                        ImpersonateUser.Instance.Logout();
                    }

                    if (isValid == false)
                    {
                        m_errorProvider.SetError(control, Resource.ResourceUtil.GetString("invalidImpersonationUserPassProp"));
                        return !validateAll;
                    }
                }
            }
            catch
            {
                validateAll = false;
            }

            return validateAll;
        }

		
      /// <summary>
      /// A null user throws an exception that is caught at once, so null returns false and leaves
      /// both boxes unchanged.
      /// </summary>
      private bool PopulateImpersonationGroup( ImpersonatingUser userObj )
      {
         bool recallSettingsstatus = true;
         try
         {
            if(userObj == null)
            {
               throw new Exception(Resource.ResourceUtil.GetString("undefinedImpersonatingUser"));
            }
            this.m_tbUserName.Text = userObj.UserName;
            this.m_tbPassword.Text = userObj.Password;
         }
         catch (Exception)
         {
            // Flips true to false.
            recallSettingsstatus = !recallSettingsstatus;
         }
         return recallSettingsstatus;
      }
		     		
		private bool PopulateUI()
		{
			bool retVal = true;
            try 
			{
                // PopulateImpersonationGroup's result is discarded, so only an exception thrown by
                // ConfigService makes PopulateUI return false.
                PopulateImpersonationGroup( ConfigService.GetImpersonatingUser(false) );

            } 
			catch (Exception) 
			{
				retVal = !retVal;
			}
			return retVal;
		} 

		private void ImpersonationLoginForm_Load(object sender, System.EventArgs e)
		{		  
		    // The result is ignored; if reading fails, the boxes keep their designer values.
		    PopulateUI();
		}    
		        
		private void m_retryButton_Click(object sender, System.EventArgs e)
		{
            // A failed step returns without closing the form, so the user can edit the fields and
            // press Retry again.
            if (!ValidateImpersonationUser())
            {
                return;
            }

            if (UpdateServerSettings() == false)
			{
				return;
			}

			MessageBox.Show( Resource.ResourceUtil.GetString("advancedSettingsSuccessMsg"),
				Text,
				MessageBoxButtons.OK,
				MessageBoxIcon.Information );

			// Setting DialogResult closes the form when it is shown modally.
			DialogResult = DialogResult.OK;
		}

		private void m_cancelButton_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}

        private void m_tbPassword_TextChanged(object sender, EventArgs e)
        {
            // Only the mark is cleared; the password is checked again on Retry.
            m_errorProvider.SetError(m_tbPassword, null);
        }

        private void m_tbUserName_TextChanged(object sender, EventArgs e)
        {
            // Runs on each keystroke; the result is ignored, and the call only updates the error
            // mark.
            ValidationUtil.ValidateUserInput(m_errorProvider, m_tbUserName, ValidationChecks.ValidateInvalidChars);
        }	
		#endregion		
	}
}
