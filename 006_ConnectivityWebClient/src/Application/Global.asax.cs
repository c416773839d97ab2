/*
 * Hooks the web application's lifetime and per-request events. Application_Start reads the
 * check-out switch into a static flag that other code reads later, then initializes the library.
 * On each request, an oversized body is drained and the request is redirected to the error page,
 * and the user is rebuilt from the forms-authentication cookie plus a second cookie that the
 * ticket names. Unhandled errors redirect to the same error page with the message in the query
 * string.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using Connectivity.WebClient.Framework;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using System.Web.Security;
using System.Security.Principal;
using System.Reflection;
using System.Web.Configuration;
using System.Configuration;

using Autodesk.DataManagement.Client.Framework.Vault;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for Global.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        /// <summary>
        /// Shared by all requests and sessions; it stays false unless the configuration value
        /// parses as a boolean true.
        /// </summary>
        public static bool EnableCheckOutWorkflows = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public Global()
        {
            InitializeComponent();
        }

        protected void Application_Start(Object sender, EventArgs e)
        {
            try
            {
                string enableConfigSetting = GenericUtil.ReadConfigString("EnableCheckOutWorkflows");

                // TryParse itself sets the flag to false on failure; values such as "True" or
                // "false" parse, but "yes" does not.
                if (!bool.TryParse(enableConfigSetting, out EnableCheckOutWorkflows))
                {
                    EnableCheckOutWorkflows = false;
                }
            }
            catch (System.Exception)
            {
                // Covers the configuration read throwing, so startup still reaches
                // Library.Initialize.
                EnableCheckOutWorkflows = false;
            }

            Library.Initialize();
        }

        protected void Session_Start(Object sender, EventArgs e)
        {
            Session["sessionvalid"] = true;
        }

        protected void Application_BeginRequest(Object sender, EventArgs e)
        {
            // Fallback limit of 51,200,000 bytes, used when no httpRuntime section is found.
            int maxRequestLength = 1024 * 50000;
            HttpRuntimeSection section1 = ConfigurationManager.GetSection("system.web/httpRuntime") as HttpRuntimeSection;
            if (section1 != null)
            {
                // The configured limit is in kilobytes and is scaled by 1000, so 4096 becomes
                // 4,096,000 bytes.
                maxRequestLength = section1.MaxRequestLength * 1000;
            }

            HttpRequest request = HttpContext.Current.Request;
            if (request.ContentLength > maxRequestLength)
            {
                HttpApplication app = sender as HttpApplication;
                HttpContext context = app.Context;
                // The worker request is the one the context serves as a service provider.
                HttpWorkerRequest wr = (HttpWorkerRequest)((IServiceProvider)context).GetService(typeof(HttpWorkerRequest));
                if (wr.HasEntityBody())
                {
                    //discard the buffer data
                    int totalBytes = wr.GetTotalEntityBodyLength();
                    int reqBytes = 0;
                    if (null != wr.GetPreloadedEntityBody())
                        reqBytes = wr.GetPreloadedEntityBody().Length;
                    if (!wr.IsEntireEntityBodyIsPreloaded())
                    {
                        byte[] bytes = new byte[512];
                        int num = reqBytes;
                        // Reads in 512-byte chunks while the bytes left are at least the size of
                        // the last read, then reads the remainder. Example: 10,000 bytes total
                        // with 2,000 preloaded gives 15 full reads up to 9,680, then one read of
                        // 320.
                        while (totalBytes - num >= reqBytes)
                        {
                            reqBytes = wr.ReadEntityBody(bytes, bytes.Length);
                            // A zero or negative read means no more data arrives, so draining
                            // stops early.
                            if (reqBytes <= 0)
                                break;
                            num += reqBytes;
                        }
                        if (reqBytes > 0)
                            reqBytes = wr.ReadEntityBody(bytes, totalBytes - num);
                    }
                }

                // Every oversized request ends here, whether or not it had a body.
                context.Response.Redirect("FileNotFound.aspx");
            }

        }

        protected void Application_EndRequest(Object sender, EventArgs e)
        {

        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
            // Each request starts anonymous, and every early return below leaves it that way.
            IPrincipal security = null;
            Context.User = security;

            string cookieName = FormsAuthentication.FormsCookieName;
            HttpCookie authCookie = Context.Request.Cookies[cookieName];
            if (null == authCookie)
            {
                return;
            }

            FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(authCookie.Value);
            if (null == ticket)
            {
                return;
            }
            if (ticket.Expired)
            {
                return;
            }

            // The ticket's user data holds the name of a second cookie that carries the connection
            // information.
            HttpCookie connectionInfoAndSecurityHeader = Context.Request.Cookies[ticket.UserData];

            PSSecurityContext t = new PSSecurityContext();
            Connection vdfConn = (Connection)t.LoadVdfConnection(connectionInfoAndSecurityHeader);
            // Without a usable connection the request stays anonymous even when the ticket is
            // valid.
            if (null == vdfConn)
            {
                return;
            }

            string username = ticket.Name;
            // Create an Identity object
            GenericIdentity userIdentity = new GenericIdentity(username);
            // The principal carries the ticket's user name and no roles.
            GenericPrincipal newsecurity = new GenericPrincipal(userIdentity, null);
            
            Context.User = newsecurity;
        }

        protected void Application_Error(Object sender, EventArgs e)
        {
            string additionalInformation = string.Empty;
            // The innermost exception is turned into a message and URL-encoded into the error
            // query parameter.
            Response.Redirect("~/FileNotFound.aspx?error=" + HttpUtility.UrlEncode(ExplorerMessageBox.GetErrorMessage(Server.GetLastError().GetBaseException(), ref additionalInformation)));
        }

        protected void Session_End(Object sender, EventArgs e)
        {

        }

        protected void Application_End(Object sender, EventArgs e)
        {

        }

        #region Web Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
