/*
 * A sign-in dialog for the administrative console that collects a server address, an
 * authentication type and credentials, signs in through SecurityService, and stores the result in
 * ConfigUtil.Instance.VaultAdminLogin. The constructor checks whether the current site can be
 * reached and, from that and the reconfigure flag, decides whether the server field is shown and
 * which title and help keyword apply. The OK handler then checks the input, fetches the server
 * identities, signs in by the selected type, confirms the account is an admin and, while the
 * server field is visible, registers the site. Each failure marks a field through m_errorProvider
 * and sets DialogResult to None so the dialog stays open. AuthenticationType pairs an AuthType
 * with a display name for binding to the login type combo box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using static Autodesk.DataManagement.Client.Framework.Forms.Library;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Autodesk.DataManagement.Client.Framework.Vault.Forms.Settings;
using Autodesk.DataManagement.Client.Framework.Vault;
using Autodesk.DataManagement.Client.Framework.Forms.Currency;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common;
using Connectivity.Server.Common.Util;
using Connectivity.Request.Vault.Currency;

namespace Connectivity.Application.FilestoreConsole
{
    public class SignInForm : ExplorerDialog
    {
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox m_userNameTextBox;
        private System.Windows.Forms.TextBox m_passwordTextBox;
        private System.Windows.Forms.Button m_cancelButton;
        private System.Windows.Forms.Button m_okButton;
        private System.Windows.Forms.Button m_helpButton;
        private ExtendedErrorProvider m_errorProvider;
        /// <summary>
        /// Updated by loginTypeComboBox_SelectedIndexChanged and read by the OK handler with
        /// HasFlag. Until the combo box reports a selection, it stays Standard.
        /// </summary>
        private AuthType m_selectedType = AuthType.Standard;
        
        /// <summary>
        /// Gets/sets the value stored in the user name field.
        /// </summary>
        public string UserName
        {
            get { return m_userNameTextBox.Text; }
            set { m_userNameTextBox.Text = value; }
        }

        private TextBox m_admsTextbox;
        private Label m_admsLabel;
        private TableLayoutPanel tableLayoutPanel1;
        private ComboBox loginTypeComboBox;
        private Label loginTypeLabel;
        private PictureBox m_pictureBox;
        private Panel panel1;
        private readonly System.ComponentModel.Container components = null;
        /// <summary>
        /// Built in the constructor with either two or three entries. The Standard entry is always
        /// present, which SetSelectedAuthType relies on for its fallback.
        /// </summary>
        List<AuthenticationType> m_authTypes;

        /// <summary>
        /// With reconfigure false and a reachable site, the server row is hidden and the dialog
        /// shrinks. With reconfigure true and a reachable site, only the banner is hidden. If the
        /// site cannot be reached, reconfigure is forced on and the server row stays visible with
        /// the error shown. In that case the height is not reduced.
        /// </summary>
        public SignInForm(bool reconfigure = false)
        {
            InitializeComponent();
            HelpProductName = ((ApplicationClass)ExplorerApp.Application).HelpProductName;
            m_errorProvider.SetColorChangeOnError(m_userNameTextBox, false);
            m_errorProvider.SetColorChangeOnError(m_passwordTextBox, false);
            m_errorProvider.SetColorChangeOnError(m_admsTextbox, false);
            if (LocalSiteConfiguration.Instance.IsConfigured)
            {
                // Pre-fills the server address so the user can edit it when the server row is
                // shown.
                m_admsTextbox.Text = LocalSiteConfiguration.Instance.DataManager.Uri;
            }
            try
            {
                SiteService.TestCurrentSite();
                if (!reconfigure)
                {
                    //Already admin configured
                    m_admsTextbox.Visible = false;
                    m_admsLabel.Visible = false;

                    // Make dialog smaller if showing login instead of ADMS configuration parameter.
                    Height -= m_admsLabel.Height;
                }
                else
                {
                    m_pictureBox.Visible = false;
                    Height -= m_admsLabel.Height;
                }
            }
            catch (Exception ex)
            {
                // Forcing reconfigure here makes the block below switch the title and help keyword
                // to server configuration.
                reconfigure = true;
                // We can't connect to the site.
                m_errorProvider.SetError(m_admsTextbox, ManagerMessageBox.ParseErrorMessage(ex));
            }
            if (reconfigure)
            {
                Text = Strings.titleServerConfiguration;
                HelpKeyword = "ID_ServerConfiguration.htm";
            }
            m_authTypes = new List<AuthenticationType>();
            // The Autodesk ID option is added only when DarkSkyUtils reports that mode disabled,
            // so the list has three entries or two.
            if (!DarkSkyUtils.IsDarkSkyEnabled())
            {
                m_authTypes.Add(new AuthenticationType(AuthType.AutodeskId, Strings.AuthenticationTypeAutodeskId));
            }
            m_authTypes.Add(new AuthenticationType(AuthType.Standard, Strings.AuthenticationTypeStandard));
            m_authTypes.Add(new AuthenticationType(AuthType.Windows, Strings.AuthenticationTypeWinAuth));
            loginTypeComboBox.DataSource = m_authTypes;
            // The default is Standard, from m_selectedType's initial value. A caller can change it
            // afterwards through the AuthenticationType property.
            SetSelectedAuthType(m_selectedType);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SignInForm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_userNameTextBox = new System.Windows.Forms.TextBox();
            this.m_passwordTextBox = new System.Windows.Forms.TextBox();
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_helpButton = new System.Windows.Forms.Button();
            this.m_errorProvider = new Connectivity.Common.ExtendedErrorProvider();
            this.loginTypeComboBox = new System.Windows.Forms.ComboBox();
            this.m_admsLabel = new System.Windows.Forms.Label();
            this.m_admsTextbox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.loginTypeLabel = new System.Windows.Forms.Label();
            this.m_pictureBox = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).BeginInit();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.m_helpProviderDialog.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            this.m_helpProviderDialog.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // m_userNameTextBox
            // 
            resources.ApplyResources(this.m_userNameTextBox, "m_userNameTextBox");
            this.m_userNameTextBox.Name = "m_userNameTextBox";
            this.m_helpProviderDialog.SetShowHelp(this.m_userNameTextBox, ((bool)(resources.GetObject("m_userNameTextBox.ShowHelp"))));
            this.m_userNameTextBox.TextChanged += new System.EventHandler(this.m_userNameTextBox_TextChanged);
            // 
            // m_passwordTextBox
            // 
            resources.ApplyResources(this.m_passwordTextBox, "m_passwordTextBox");
            this.m_passwordTextBox.Name = "m_passwordTextBox";
            this.m_helpProviderDialog.SetShowHelp(this.m_passwordTextBox, ((bool)(resources.GetObject("m_passwordTextBox.ShowHelp"))));
            this.m_passwordTextBox.TextChanged += new System.EventHandler(this.m_passwordTextBox_TextChanged);
            // 
            // m_cancelButton
            // 
            resources.ApplyResources(this.m_cancelButton, "m_cancelButton");
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_cancelButton, ((bool)(resources.GetObject("m_cancelButton.ShowHelp"))));
            // 
            // m_okButton
            // 
            resources.ApplyResources(this.m_okButton, "m_okButton");
            this.m_okButton.Name = "m_okButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_okButton, ((bool)(resources.GetObject("m_okButton.ShowHelp"))));
            this.m_okButton.Click += new System.EventHandler(this.m_okButton_Click);
            // 
            // m_helpButton
            // 
            resources.ApplyResources(this.m_helpButton, "m_helpButton");
            this.m_helpProviderDialog.SetHelpKeyword(this.m_helpButton, resources.GetString("m_helpButton.HelpKeyword"));
            this.m_helpProviderDialog.SetHelpNavigator(this.m_helpButton, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("m_helpButton.HelpNavigator"))));
            this.m_helpButton.Name = "m_helpButton";
            this.m_helpProviderDialog.SetShowHelp(this.m_helpButton, ((bool)(resources.GetObject("m_helpButton.ShowHelp"))));
            this.m_helpButton.Click += this.m_helpButton_Click;
            // 
            // m_errorProvider
            // 
            this.m_errorProvider.ContainerControl = this;
            // 
            // loginTypeComboBox
            // 
            this.loginTypeComboBox.DisplayMember = "Name";
            resources.ApplyResources(this.loginTypeComboBox, "loginTypeComboBox");
            this.loginTypeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.loginTypeComboBox.FormattingEnabled = true;
            this.loginTypeComboBox.Name = "loginTypeComboBox";
            this.m_helpProviderDialog.SetShowHelp(this.loginTypeComboBox, ((bool)(resources.GetObject("loginTypeComboBox.ShowHelp"))));
            this.loginTypeComboBox.ValueMember = "AuthType";
            this.loginTypeComboBox.SelectedIndexChanged += new System.EventHandler(this.loginTypeComboBox_SelectedIndexChanged);
            // 
            // m_admsLabel
            // 
            resources.ApplyResources(this.m_admsLabel, "m_admsLabel");
            this.m_admsLabel.Name = "m_admsLabel";
            this.m_helpProviderDialog.SetShowHelp(this.m_admsLabel, ((bool)(resources.GetObject("m_admsLabel.ShowHelp"))));
            // 
            // m_admsTextbox
            // 
            resources.ApplyResources(this.m_admsTextbox, "m_admsTextbox");
            this.m_admsTextbox.Name = "m_admsTextbox";
            this.m_helpProviderDialog.SetShowHelp(this.m_admsTextbox, ((bool)(resources.GetObject("m_admsTextbox.ShowHelp"))));
            this.m_admsTextbox.TextChanged += new System.EventHandler(this.m_admsTextbox_TextChanged);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.loginTypeComboBox, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.loginTypeLabel, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.m_admsLabel, 0, 3);
            this.tableLayoutPanel1.Controls.Add(this.m_pictureBox, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_admsTextbox, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 4);
            this.tableLayoutPanel1.Controls.Add(this.m_passwordTextBox, 1, 5);
            this.tableLayoutPanel1.Controls.Add(this.m_userNameTextBox, 1, 4);
            this.tableLayoutPanel1.Controls.Add(this.label2, 0, 5);
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 6);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // loginTypeLabel
            // 
            resources.ApplyResources(this.loginTypeLabel, "loginTypeLabel");
            this.loginTypeLabel.Name = "loginTypeLabel";
            this.m_helpProviderDialog.SetShowHelp(this.loginTypeLabel, ((bool)(resources.GetObject("loginTypeLabel.ShowHelp"))));
            // 
            // m_pictureBox
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.m_pictureBox, 2);
            resources.ApplyResources(this.m_pictureBox, "m_pictureBox");
            this.m_pictureBox.Image = global::Connectivity.Application.FilestoreConsole.Strings.AVFSLoginBanner;
            this.m_pictureBox.Name = "m_pictureBox";
            this.m_helpProviderDialog.SetShowHelp(this.m_pictureBox, ((bool)(resources.GetObject("m_pictureBox.ShowHelp"))));
            this.m_pictureBox.TabStop = false;
            // 
            // panel1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.panel1, 2);
            this.panel1.Controls.Add(this.m_cancelButton);
            this.panel1.Controls.Add(this.m_helpButton);
            this.panel1.Controls.Add(this.m_okButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            this.m_helpProviderDialog.SetShowHelp(this.panel1, ((bool)(resources.GetObject("panel1.ShowHelp"))));
            // 
            // SignInForm
            // 
            this.AcceptButton = this.m_okButton;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.m_cancelButton;
            this.Controls.Add(this.tableLayoutPanel1);
            this.m_helpProviderDialog.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.HelpKeyword = "ID_login.htm";
            this.m_helpProviderDialog.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.Name = "SignInForm";
            this.PersistLocation = true;
            this.m_helpProviderDialog.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            ((System.ComponentModel.ISupportInitialize)(this.m_errorProvider)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBox)).EndInit();
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        #region Button Handlers

        /// <summary>
        /// Checks run in this order: user name, then server address, then server identities, then
        /// the sign-in itself. The user name may be blank only for Autodesk ID. With Windows
        /// authentication the selection handler has already filled the field with the current
        /// account name, so that check passes. The OK button has no DialogResult of its own, so the
        /// dialog closes only when the last line sets OK.
        /// </summary>
        private void m_okButton_Click(object sender, EventArgs e)
        {
            try
            {
                ClearUIErrors();
                // Make sure we have a user name & password
                if (StringUtils.IsNullOrEmpty(m_userNameTextBox.Text.Trim()) && !m_selectedType.HasFlag(AuthType.AutodeskId))
                {
                    ManagerMessageBox.Show(Strings.SignInEmptyUserNameError);
                    m_userNameTextBox.Focus();
                    m_errorProvider.SetError(m_userNameTextBox, Strings.SignInEmptyUserNameError);
                    return;
                }

                // make sure that we have an adms server to connect to
                if (StringUtils.IsNullOrEmpty(m_admsTextbox.Text.Trim()))
                {
                    ManagerMessageBox.Show(Strings.SignInEmptyAdmsServerError);
                    m_admsTextbox.Focus();
                    m_errorProvider.SetError(m_admsTextbox, Strings.SignInEmptyAdmsServerError);
                    return;
                }

                // get the server identities service manager for logging in
                ServerIdentities ids;
                try
                {
                    ids = WebServiceManager.GetServerIdentities(m_admsTextbox.Text);
                }
                catch (Exception ex)
                {
                    string msg = ManagerMessageBox.ParseErrorMessage(ex);
                    ManagerMessageBox.Show(ex);
                    m_admsTextbox.Focus();
                    m_errorProvider.SetError(m_admsTextbox, msg);
                    return;
                }

                // Windows is tested before AutodeskId, so a value carrying both flags signs in
                // with Windows authentication.
                if (m_selectedType.HasFlag(AuthType.Windows))
                {
                    SecurityService.WinAuthSignIn(ids);
                    ConfigUtil.Instance.VaultAdminLogin = new LoginInfo(false);
                }
                else if (m_selectedType.HasFlag(AuthType.AutodeskId))
                {
                    string code = SecurityService.AutodeskIDSignIn(ids, this.Handle);
                    // For Autodesk ID, the code returned by the sign-in is stored where a user
                    // name normally goes, with an empty password.
                    ConfigUtil.Instance.VaultAdminLogin = new LoginInfo(code, string.Empty, false, AuthType.AutodeskId);
                }
                else
                {
                    string userName = m_userNameTextBox.Text.Trim();
                    string password = m_passwordTextBox.Text;
                    SecurityService.SignIn2(ids, userName, password);
                    ConfigUtil.Instance.VaultAdminLogin = new LoginInfo(userName, password, false, AuthType.Standard);
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation or sign-in lands here. Setting None keeps the form
                // open so the user can correct the marked field.
                HandleLoginErrors(ex);
                
                DialogResult = DialogResult.None;
                return;
            }
            
            // Make sure the account is an admin
            if (!SecurityService.IsAdmin)
            {
                // The admin check comes after the credentials were stored. CleanupOnError then
                // clears them so the non-admin login cannot be reused.
                ManagerMessageBox.Show(Strings.userIsNotAdminError);
                m_userNameTextBox.Focus();
                m_errorProvider.SetError(m_userNameTextBox, Strings.userIsNotAdminError);
                // remove the login credentials that we just saved
                CleanupOnError();
                DialogResult = DialogResult.None;
                return;
            }
            // add the site to the list of administrable sites for this system
            if (m_admsTextbox.Visible)
            {
                // The server field is visible only when reconfiguring or when the site could not
                // be reached, so the site is added only in those cases. A failure clears the
                // stored credentials, like the admin check does.
                try
                {
                    SiteService.AddCurrentSite(m_admsTextbox.Text, SecurityService.Manager.AuthService.Session);
                }
                catch (Exception ex)
                {
                    string msg = ManagerMessageBox.ParseErrorMessage(ex);
                    ManagerMessageBox.Show(ex);
                    m_admsTextbox.Focus();
                    m_errorProvider.SetError(m_admsTextbox, msg);
                    // remove the login credentials that we just saved
                    CleanupOnError();
                    DialogResult = DialogResult.None;
                    return;
                }
                ManagerMessageBox.Show(string.Format(Strings.addsiteSuccess, m_admsTextbox.Text), ButtonConfiguration.OK, false);
            }

            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Clears the stored login in ConfigUtil and in SecurityService. Any exception is
        /// swallowed, so callers on an error path always go on to set DialogResult.
        /// </summary>
        private static void CleanupOnError()
        {
            try
            {
                //Need to clear the credentials so logins fail.
                ConfigUtil.Instance.VaultAdminLogin = null;
                SecurityService.ClearLoginInfo();
            }
            // No specific exception handling - just continue. Something more
            // serious is likely happening.
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Routes a sign-in failure by the error code parsed from it. The first group marks both
        /// credential fields with the parsed message. 8011 marks the login type combo box with the
        /// Autodesk ID credentials text. 311 and 327 go to their own handlers. Any other code only
        /// shows the exception. The 8011 and 311 branches show no message box.
        /// </summary>
        private void HandleLoginErrors(Exception ex)
        {
            if (ex == null)
            {
                return;
            }


            switch (ManagerMessageBox.ParseErrorCode(ex))
            {
                case 154:       //Incorrect Credentials
                case 301:
                case 304:
                case 312:
                    {
                        string msg = ManagerMessageBox.ParseErrorMessage(ex);
                        ManagerMessageBox.Show(ex);
                        m_errorProvider.SetError(m_passwordTextBox, msg);
                        m_errorProvider.SetError(m_userNameTextBox, msg);
                        m_userNameTextBox.Focus();
                        break;
                    }
                case 8011:
                    {
                        string error = Strings.AutodeskIDCredentialsError;
                        m_errorProvider.SetError(loginTypeComboBox, error);
                        loginTypeComboBox.Focus();
                        break;
                    }
                case 311: //Wrong Auth Type
                    {
                        HandleWinAuthSignInException();
                        break;
                    }
                case 327:
                    {
                        HandlePasswordNotCompliantException(ex);
                        m_userNameTextBox.Focus();
                        break;
                    }
                default:
                    {
                        //Most likely a service error, or otherwise some error not caused by incorrect input.
                        ManagerMessageBox.Show(ex);
                        break;
                    }
            }
        }

        private void loginTypeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected item is an AuthenticationType because the combo box's DataSource is
            // m_authTypes.
            AuthenticationType authType = (AuthenticationType)loginTypeComboBox.SelectedItem;
            m_selectedType = authType.AuthType;
            ///Gray out the user input fields if we don't need to use them for windows and autodesk ID authentication.
            if ((authType.AuthType & AuthType.AutodeskId) != 0)
            {
                m_userNameTextBox.Text = string.Empty;
                m_passwordTextBox.Text = string.Empty;
                m_userNameTextBox.Enabled = false;
                m_passwordTextBox.Enabled = false;
            }
            else if ((authType.AuthType & AuthType.Windows) != 0)
            {
                // Fills the field with the current Windows account name. This lets the OK
                // handler's empty user name check pass, although the Windows branch there never
                // reads these fields.
                m_userNameTextBox.Text = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
                // A placeholder only: the Windows sign-in path in the OK handler does not read the
                // password box.
                m_passwordTextBox.Text = "*****";
                m_userNameTextBox.Enabled = false;
                m_passwordTextBox.Enabled = false;

            }
            else
            {
                // The user name is left as it was. After switching from Windows to Standard, the
                // Windows account name stays in the field until edited.
                m_userNameTextBox.Enabled = true;
                m_passwordTextBox.Enabled = true;
                m_passwordTextBox.Text = string.Empty;
            }
            ClearUIErrors();
        }

        /// <summary>
        /// Passing null removes the error mark from each of the four input controls.
        /// </summary>
        private void ClearUIErrors()
        {
            m_errorProvider.SetError(m_userNameTextBox, null);
            m_errorProvider.SetError(m_passwordTextBox, null);
            m_errorProvider.SetError(m_admsTextbox, null);
            m_errorProvider.SetError(loginTypeComboBox, null);
        }

        /// <summary>
        /// Looks up a registered custom UI handler for the error code. If one exists, the server
        /// address and trimmed user name go to it through ex.Data, and the DialogResult it returns
        /// is not used. With no handler, the exception is shown in a message box.
        /// </summary>
        private void HandlePasswordNotCompliantException(Exception ex)
        {
            var customUIExceptionProvider =
                CustomUIExceptionRegistration.GetProvider(VaultServiceErrorException.CreateLegacyCustomVaultServiceErrorException
                    (ManagerMessageBox.ParseErrorCode(ex)));

            if (customUIExceptionProvider != null)
            {
                DialogResult result = DialogResult.None;
                ex.Data["ServerName"] = m_admsTextbox.Text;
                ex.Data["UserName"] = m_userNameTextBox.Text.Trim();
                customUIExceptionProvider.HandleException(ex, ref result);
            }
            else
            {
                ManagerMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Reads the saved login type preference, defaulting to Standard. If the saved type has the
        /// Windows flag, the UsePSAuth message is chosen, otherwise the UseWinAuth one. The message
        /// is written to both credential fields rather than shown in a dialog.
        /// </summary>
        private void HandleWinAuthSignInException()
        {
            // get the last login type if it is set
            var loginType = ApplicationPreferences.Get("\\Login",
                "SelectedAuthenticationType", (int)AuthType.Standard);
            // show up the appropriate message based on what the previous login was
            string error = ((AuthType)loginType).HasFlag(AuthType.Windows) ? Strings.SignInExceptionUsePSAuth : Strings.SignInExceptionUseWinAuth;
            ManagerMessageBox.WriteLine(error);
            m_errorProvider.SetError(m_passwordTextBox, error);
            m_errorProvider.SetError(m_userNameTextBox, error);
            m_userNameTextBox.Focus();
        }

        private void m_helpButton_Click(object sender, EventArgs e)
        {
            ShowHelp();
        }

        #endregion

        /// <summary>
        /// The getter returns m_selectedType. The setter only changes the combo box selection, so
        /// m_selectedType follows through the SelectedIndexChanged handler when the selected item
        /// actually changes.
        /// </summary>
        public AuthType AuthenticationType
        {
            get { return m_selectedType; }
            set
            {
                AuthType formatType = value;
                SetSelectedAuthType(formatType);
            }
        }

        /// <summary>
        /// Each of the three TextChanged handlers clears the error on its own field only, so errors
        /// on the other fields stay until they are edited or ClearUIErrors runs.
        /// </summary>
        private void m_userNameTextBox_TextChanged(object sender, EventArgs e)
        {
            m_errorProvider.SetError(m_userNameTextBox, null);
        }

        private void m_passwordTextBox_TextChanged(object sender, EventArgs e)
        {
            m_errorProvider.SetError(m_passwordTextBox, null);
        }

        private void m_admsTextbox_TextChanged(object sender, EventArgs e)
        {
            m_errorProvider.SetError(m_admsTextbox, null);
        }

        /// <summary>
        /// Picks the first entry that shares any flag bit with type, otherwise the Standard entry.
        /// For example, passing AutodeskId when that entry was not added, or passing a zero value,
        /// matches nothing and selects Standard. First cannot throw because the constructor always
        /// adds Standard.
        /// </summary>
        private void SetSelectedAuthType(AuthType type)
        {
            var comboBox = loginTypeComboBox;
            var selectedItem =
                m_authTypes.FirstOrDefault(x => (x.AuthType & type) != 0) ??
                m_authTypes.First(x => (x.AuthType & AuthType.Standard) != 0);

            comboBox.SelectedItem = selectedItem;
        }
    }

    /// <summary>
    /// One entry of the login type list. InitializeComponent binds Name as the combo box's
    /// DisplayMember and AuthType as its ValueMember. The private setters fix both after
    /// construction.
    /// </summary>
    public class AuthenticationType
    {
        public AuthenticationType(AuthType type, string name)
        {
            Name = name;
            AuthType = type;
        }

        public string Name { get; private set; }

        public AuthType AuthType { get; private set; }
    }
}
