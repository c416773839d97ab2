using System;
using System.IO;
using System.Web;
using System.Threading;
using System.Web.Security;
using System.Web.Configuration;
using System.Configuration;

using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

using Connectivity.Proxies.Utils;
using Connectivity.Common.Vault;

using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for Login.
    /// </summary>
    public class Login : BasePage
    {
        #region Web Form Controls
        protected Header m_headerControl;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.TextBox m_userTextBox;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.TextBox m_pwdTextBox;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.TextBox m_svrTextBox;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.TextBox m_vaultTextBox;
        protected System.Web.UI.WebControls.Button loginBtn;
        protected System.Web.UI.WebControls.CheckBox checkboxWinAuth;
        protected System.Web.UI.WebControls.CheckBox checkboxReadOnlyAccess;
        protected System.Web.UI.HtmlControls.HtmlForm Form1;
        protected System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
        #endregion
        #region Private member variables
        protected string m_serverNameAlert = string.Empty;
        protected string m_vaultNameAlert = string.Empty;
        protected string m_userNameAlert = string.Empty;
        protected string m_pageTitle = string.Empty;
        /// <summary>
        /// The same name labels the saved security context and is placed in the ticket's user data,
        /// so the two have to match.
        /// </summary>
        private static string m_sSecurityContextName = "SecurityContext";
        private Connection m_vdfConn = null;
        #endregion

        #region Protected Properties
        // Represents the strongly typed application object
        protected new HttpApplication ApplicationInstance
        {
            get { return (HttpApplication)Context.ApplicationInstance; }
        }
		protected System.Web.Profile.DefaultProfile Profile
		{
			get { return (System.Web.Profile.DefaultProfile ) Context.Profile ; }
		}	
        #endregion

        #region Event Handlers

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // These run on every request, postbacks included. The control texts further down
                // are set only on the first load and keep their values through view state.
                m_serverNameAlert = GetLocalizedString("IDS_LOGIN_SERVER_NAME_ALERT");
                m_vaultNameAlert = GetLocalizedString("IDS_LOGIN_VAULT_NAME_ALERT");
                m_userNameAlert = GetLocalizedString("IDS_LOGIN_USER_NAME_ALERT");
                m_pageTitle = GetLocalizedString("IDS_ADSKPS_TITLE_TEXT");

                if (!IsPostBack)
                {
                    if (this.Request.QueryString["ErrorCode"] != null)
                    {
                        // int.Parse throws on a missing or non-numeric ErrorCode, and the general
                        // catch below reports it.
                        string exceptionMessage = ExplorerExceptionParser.GetMessage(int.Parse(this.Request.QueryString["ErrorCode"]));

                        ExplorerMessageBox.ShowPage(exceptionMessage, IconType.Information);
                    }

                    string ticket = HttpUtility.UrlDecode(this.Request.QueryString["Ticket"]);
                    string user = HttpUtility.UrlDecode(this.Request.QueryString["UserName"]);
                    string server = HttpUtility.UrlDecode(this.Request.QueryString["Server"]);
                    // This branch takes a ticket handed back by a Windows-authentication login; it
                    // runs only when Ticket and UserName are both present and the user name
                    // contains a backslash.
                    if (ticket != null && user != null && user.Contains("\\"))
                    {
                        string vault = HttpUtility.UrlDecode(this.Request.QueryString["Database"]);

                        BasePSSecurityContext.SaveLogonInfo(user, vault, server, true);
                        long useId = -1;
                        long.TryParse(this.Request.QueryString["UserID"], out useId);

                        ServerIdentities sid = WebServiceManager.GetServerIdentities(server);
                        UserIdTicketCredentials credentials = new UserIdTicketCredentials(sid, vault, useId, ticket);
                        WebServiceManager webSvr = new WebServiceManager(credentials);

                        AuthenticationFlags flags = AuthenticationFlags.Standard | AuthenticationFlags.Vault;

                        // bool.Parse throws when ReadOnly is missing or is not True/False; the
                        // general catch below then shows the error instead of signing in.
                        if (bool.Parse(this.Request.QueryString["ReadOnly"]))
                        {
                            flags = flags | AuthenticationFlags.ReadOnly;
                        }

                        Connection vconn = new Connection(webSvr, vault, useId, server, flags);
                        PSSecurityContext securityContext = new PSSecurityContext(vconn, m_sSecurityContextName);
                        securityContext.SaveSecurityContext();

                        // AuthenticateUser redirects without ending the response, so this return
                        // is what keeps the rest of the form setup from running.
                        AuthenticateUser(user);

                        return;
                    }

					// log out the user if the Logoff key was set in the url.
					string logoff = this.Request.QueryString["Logoff"];
					if(logoff != null)
					{
						// Any Logoff value other than True/False (any case) makes bool.Parse
						// throw, so the form is never filled in.
						if(bool.Parse(logoff))
						{
							try
							{
								BasePSSecurityContext.SignOut();
							}
							catch (System.Net.WebException)
							{
								// the server may not exist anymore; the user is logged off anyway
							}

							//remove the cookie 
							FormsAuthentication.SignOut();
						}
					}
                    
					loginBtn.Text = GetLocalizedString("IDS_LOGIN_LOGINBTN_TEXT");
                    Label1.Text = GetLocalizedString("IDS_LOGIN_LABEL1_TEXT");
                    Label2.Text = GetLocalizedString("IDS_LOGIN_LABEL2_TEXT");
                    Label3.Text = GetLocalizedString("IDS_LOGIN_LABEL3_TEXT");
                    Label4.Text = GetLocalizedString("IDS_LOGIN_LABEL4_TEXT");
                    Label5.Text = GetLocalizedString("IDS_LOGIN_LABEL5_TEXT");
                    checkboxWinAuth.Text = GetLocalizedString("IDS_LOGIN_WINAUTH_TEXT");
					checkboxReadOnlyAccess.Text = GetLocalizedString("IDS_LOGIN_READ_ONLY_ACCESS_TEXT");
					checkboxReadOnlyAccess.Visible = Global.EnableCheckOutWorkflows;
					// The box is checked whenever ReadConfigString returns non-null for the
					// setting; the value itself is never looked at.
					checkboxReadOnlyAccess.Checked = (GenericUtil.ReadConfigString("EnableCheckOutWorkflows") != null);
                    // the logoff button is hidden on the login page
				    m_headerControl.IsLogoffButtonVisible = false;
                    // Logon info saved earlier pre-fills the form. After a Windows sign-in the
                    // user name stays blank and the fields are locked, the same way the checkbox
                    // handler locks them.
                    if (BasePSSecurityContext.Server != null && BasePSSecurityContext.Server != string.Empty)
                    {
                        if (BasePSSecurityContext.WinAuth == true)
                        {
                            checkboxWinAuth.Checked = true;
                            m_userTextBox.Text = string.Empty;
                            m_userTextBox.Enabled = m_pwdTextBox.Enabled = false;
                            m_userTextBox.BackColor = m_pwdTextBox.BackColor = System.Drawing.Color.LightGray;
                        }
                        else
                        {
                            m_userTextBox.Text = BasePSSecurityContext.UserName;
                        }
                        m_svrTextBox.Text = BasePSSecurityContext.Server;
                        m_vaultTextBox.Text = BasePSSecurityContext.Vault;
                    }
                    else if (Utilities.IsAutodeskDataManagementServerInstalled)
                    {
                        // ADMS case
                        // user adminitrator for the default user name
                        m_userTextBox.Text = GetLocalizedString("IDS_LOGIN_ADMIN_USER_NAME");
                        m_svrTextBox.Text = GetServerNameFromUrl();
                        m_vaultTextBox.Text = "Vault";
                    }

                    // The lowercase vault key overrides any pre-filled values. The server comes
                    // from the Server key, and a null there leaves the server box empty.
                    string queryVault = this.Request.QueryString["vault"];
                    if (queryVault != null)
                    {
                        m_svrTextBox.Text = server;
                        m_vaultTextBox.Text = queryVault;
                    }
                }
            }

            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }
        #endregion

        #region Web Form Designer generated code
        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion

        /// <summary>
        /// Handles click on the Login button. Validates entered name, password, server and vault
        /// </summary>
        protected void loginBtn_Click(object sender, System.EventArgs e)
        {
            // Response.Redirect throws ThreadAbortException from inside this block; it gets its
            // own empty catch so it never reaches the message box.
            try
            {
                //certificates need to be set here since asmx SOAP request will be sent
                RequestWrapper.SetCertificatesLocation();

                // This check runs before any field is read, so a bad server name stops the click
                // before sign-in is attempted.
                GenericUtil.CheckIfServerExists(m_svrTextBox.Text.Trim());

                string userName = m_userTextBox.Text.Trim();
                // The password is not trimmed, so leading and trailing spaces stay part of it.
                string password = m_pwdTextBox.Text;               
                string vault = m_vaultTextBox.Text.Trim();
                string server = m_svrTextBox.Text.Trim();

                if (m_vdfConn == null)
                {
				    // Win authentication
				    if (checkboxWinAuth.Checked)
				    {
						QueryString queryString = new QueryString("");
						queryString.Add("vault", HttpUtility.UrlEncode(vault));
						queryString.Add("server", HttpUtility.UrlEncode(server));
						// bool.ToString gives True or False, which is the form bool.Parse accepts.
						queryString.Add("readonly", checkboxReadOnlyAccess.Checked.ToString());
						// The current page's address goes along so that the other login page can
						// come back here with a Ticket, which is handled in Page_Load.
						queryString.Add("continue", HttpUtility.UrlEncode(Request.Url.AbsoluteUri));

                        WinAuthService service = new WinAuthService();

                        // Keeps everything up to and including the last '/', e.g.
                        // ".../Services/WinAuth.asmx" becomes ".../Services/". If the URL has no
                        // '/', LastIndexOf gives -1, so the prefix is empty.
                        string redirectUrl = service.Url.Substring(0, service.Url.LastIndexOf(Path.AltDirectorySeparatorChar) + 1);
                        redirectUrl += "login.aspx";
                        redirectUrl = SecurityUtilities.AdjustWebMethodUrlHostName(redirectUrl, server);

                        // This overload ends the response by throwing ThreadAbortException. The
                        // empty handler below catches it, so a normal redirect is not reported as
                        // an error.
                        Response.Redirect(redirectUrl + queryString.ToString());

						return;
					}
					// Call to determine Read Only or regular access.

					bool isReadOnly = true;
					if (!checkboxReadOnlyAccess.Checked)
					{
						isReadOnly = false;
					}
					m_vdfConn = BasePSSecurityContext.SignIn(userName, password, vault, server, isReadOnly);
				}
				else
				{
                    // get back to the home page
                    Response.Redirect("default.aspx");

				    return;
				}
                if (m_vdfConn != null)
                {
                    if(Request.Cookies["PSLogInfo"] != null)
						Request.Cookies["PSLogInfo"].Values.Clear();

                    // False marks a name-and-password logon, where the ticket path records true.
                    BasePSSecurityContext.SaveLogonInfo(userName, vault, server, false);
                    BasePSSecurityContext.SaveSecurityContext();

                    //create authentication ticket and redirect;
                    AuthenticateUser(userName);
                }
            }

            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex, string.Empty, IconType.Information);
            }
        }

        /// <summary>
        /// Authenticate the user. Creates FormsAuthentication ticket and redirects user to the main page
        /// </summary>
        /// <param name="userName">Uer name</param>
        private void AuthenticateUser(string userName)
        {
            // Falls back to 30 minutes when there is no authentication section. Otherwise a forms
            // timeout of 20 minutes, for example, gives an expiry 20 minutes after creation.
            double timeout = 30.0;
            AuthenticationSection configSection = ConfigurationManager.GetSection("system.web/authentication") as AuthenticationSection;
            if (configSection != null)
            {
                timeout = configSection.Forms.Timeout.TotalMinutes;
            }

            // Create new FormsAuthenticationTicket that stores the username and cookie creation time
            FormsAuthenticationTicket FormsATicket = new FormsAuthenticationTicket(
                1,                               // version
                userName,                        // Name
                DateTime.Now,                    // Creation time
                DateTime.Now.AddMinutes(timeout),// Expiration
                false,                           // Persistent
                Login.m_sSecurityContextName); // User data

            // Encrypt the ticket
            string encrypted = FormsAuthentication.Encrypt(FormsATicket);

            // Create a cookie	and add the encryptedticket to the cookie as data.
            HttpCookie authenticationCookie = new HttpCookie(FormsAuthentication.FormsCookieName, encrypted);
            // The cookie has no expiry of its own, so it lasts for the browser session. The ticket
            // inside still stops being valid after the timeout.
            Response.Cookies.Add(authenticationCookie);

            // Redirect back to the originally requested page. The response is not ended here: on
            // Mono the thread abort of an ending redirect from this page leaves a later request
            // on the same worker failing.
            string redirect = FormsAuthentication.GetRedirectUrl(m_userTextBox.Text, false);
            Response.Redirect(redirect, false);
        }

        /// <summary>
        /// Determine the server name from the url used to access this page
        /// </summary>
        /// <returns>Server Name</returns>
        private string GetServerNameFromUrl()
        {
            return this.Request.Url.Host;
        }
		
		/// <summary>
		/// This is the postback counterpart of the Windows-auth setup in Page_Load. Unchecking
		/// re-enables the fields but does not restore the text that was cleared.
		/// </summary>
		protected void checkboxWinAuth_CheckedChanged(object sender, System.EventArgs e)
		{
			if (checkboxWinAuth.Checked)
			{
				// clear username and password and disable the user name and password textboxes
				m_userTextBox.Text = string.Empty;
				m_pwdTextBox.Text = string.Empty;
				m_userTextBox.Enabled = m_pwdTextBox.Enabled = false;
				m_userTextBox.BackColor = m_pwdTextBox.BackColor = System.Drawing.Color.LightGray;
			}
			else
			{
				//enable the user and password text boxes
				m_userTextBox.Enabled = m_pwdTextBox.Enabled = true;
				m_userTextBox.BackColor = m_pwdTextBox.BackColor = System.Drawing.Color.White;
			}
		}
    }
}
