/*
 * Builds a dialog that lists the knowledge vaults on the server named in the "server" query
 * string. Every load sets the localized button, label, alert and title text. Only the first
 * request then checks that the server exists and that proxy discovery succeeds, asks the filestore
 * service anonymously for all knowledge vaults, and fills the select list sorted with its first
 * entry chosen. Errors and an empty vault list are shown in a message box and the window is then
 * closed by emitted script.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Connectivity.WebClient.Framework;
using Autodesk.Connectivity.WebServicesTools;
using Autodesk.Connectivity.WebServices;
using Autodesk.Connectivity.WebServices.FilestoreVaultSvc;

namespace Connectivity.WebClient.Application
{
    public class KnowledgeBaseListForm : BasePage
    {

        /// <summary>
        /// Set on every load, postbacks included, so these strings hold localized text whenever the
        /// page renders.
        /// </summary>
        protected string m_vaultMessage;
        protected string m_dialogTitle;
        protected System.Web.UI.WebControls.Label m_lblDatabases;
        protected HtmlSelect m_knowledgeBaseList;
        protected HtmlInputButton m_button_ok;
        protected HtmlInputButton m_button_cancel;
        protected HtmlForm Form1;
        #region Web Form Designer generated code

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
	
                m_button_ok.Value = GetLocalizedString("IDS_ITEMSEARCH_BTNOK_TEXT");
                m_button_cancel.Value = GetLocalizedString("IDS_ITEMSEARCH_BTNCANCEL_TEXT");
                m_lblDatabases.Text = GetLocalizedString("IDS_VAULT_LIST_LABEL_TEXT");
                m_vaultMessage = GetLocalizedString("IDS_VAULT_LIST_SELECT_ALERT");
                m_dialogTitle = GetLocalizedString("IDS_VAULT_LIST_DIALOG_TITLE");

                string _server = this.Request.QueryString["server"];

                // Localized text is assigned above this return so postbacks still get it; the
                // vault list is only filled on the first request.
                if (IsPostBack) return;

                RequestWrapper.SetCertificatesLocation();
                if (GenericUtil.CheckIfServerExists(_server) && BasePSSecurityContext.DiscoverProxies(_server))
                {
                    Autodesk.Connectivity.WebServices.KnowledgeVault[] kvaults = null;
                    // An empty server name returns here without filling the list, showing a
                    // message or closing the window.
                    if (_server.Equals(string.Empty))
                        return;

                    try
                    {
                        // The credentials carry no user, and the manager is disposed right after
                        // the single vault query.
                        ServerIdentities serverIdentities = WebServiceManager.GetServerIdentities(_server);
                        AnonymousCredentials credentials = new AnonymousCredentials(serverIdentities);
                        using (WebServiceManager webServiceManager = new WebServiceManager(credentials))
                        {
                            kvaults = webServiceManager.FilestoreVaultService.GetAllKnowledgeVaults();
                        }
                    }
                    catch (Exception) { kvaults = null; }

                    // A failed service call leaves kvaults null and, like an empty result, falls
                    // to the exception below, which the outer catch turns into a message.
                    if (kvaults != null && kvaults.Length > 0)
                    {
                        foreach (Autodesk.Connectivity.WebServices.KnowledgeVault kvault in kvaults)
                        {
                            System.Web.UI.WebControls.ListItem item = new System.Web.UI.WebControls.ListItem(kvault.Name);
                            m_knowledgeBaseList.Items.Add(item);
                        }
                        // Sorting runs after every name is added, so index 0 selects the first
                        // name in sorted order.
                        GenericUtil.SortList(m_knowledgeBaseList);
                        m_knowledgeBaseList.SelectedIndex = 0;
                    }
                    else
                    {
                        throw new ExplorerException(System.Convert.ToInt32(SecurityExCode.ENOUSERCREDENTIALS));
                    }
                }
                else
                {
                    // An unknown server or failed proxy discovery closes the window without any
                    // message.
                    CloseClientWindow();
                }

            }
            catch (Exception ex)
            {
                // Shows the error text first and then closes the window, so the dialog does not
                // stay open with an empty list.
                string _message = ExplorerExceptionParser.GetMessage(ex);
                ExplorerMessageBox.ShowDialog(_message, false);
                CloseClientWindow();
            }
        }

        private void CloseClientWindow()
        {
            // Written straight into the response, so the browser runs it while loading the page.
            Response.Write("<Script>window.self.close();</Script>");
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        override protected void OnInit(EventArgs e)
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
    }
}
