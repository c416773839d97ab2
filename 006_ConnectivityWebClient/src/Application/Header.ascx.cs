/*
 * Renders the page header. On first load it sets the banner image and its localized alternate
 * text, and when a connection exists it shows the server, vault and user name separated by bars.
 * Setters let the page hide the help and log-off buttons. Two helpers report whether a fixed host
 * name resolves and whether a local help index exists.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    public class Header : BaseUserControl
    {
        protected Image leftImage;
        protected Label idServerInfo;
        protected NavigationButton btnHelp;
        protected NavigationButton NavigationButton1;
        protected NavigationButton btnLogOff;
        protected HtmlGenericControl m_headTable;

        #region IBaseUserControl Interface Method Implementations
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Without a connection, the server label keeps the text from the markup.
                    if (this.BasePage.VDFConnection != null)
                    {
                        idServerInfo.Text = string.Format("{0} | {1} | {2}",
                            this.BasePage.BasePSSecurityContext.Server,
                            this.BasePage.BasePSSecurityContext.Vault,
                            this.BasePage.BasePSSecurityContext.UserName);
                    }
                    // The ../ prefix resolves against the page's URL, so the image handler is
                    // fetched one level up.
                    this.leftImage.ImageUrl = "../GetImage.ashx?DefaultImg=WebBanner.png";
                    this.leftImage.AlternateText = this.BasePage.GetLocalizedString("IDS_COMPANYLOGO_ALT_TEXT");
                }
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }
        #endregion
        #region Methods
        public bool IsLogoffButtonVisible
        {
            set { btnLogOff.Visible = value; }
        }

        public bool IsHelpButtonVisible
        {
            set { btnHelp.Visible = value; }
        }

        protected bool IsNetConnection()
        {
            try
            {
                // Any failure to resolve lands in the catch and returns false.
                System.Net.IPAddress[] adds = System.Net.Dns.GetHostAddresses("wikihelp.vendor.example");
                // True only when the first resolved address has more than six characters in its
                // text form.
                if (adds[0].ToString().Length > 6)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        protected bool HasLocalHelp()
        {
            // Checks for the help index file on disk under the application root.
            string path = this.Server.MapPath("~/help/index.html");
            return System.IO.File.Exists(path);
        }

        protected override void OnInit(EventArgs e)
        {
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            InitializeComponent();
            base.OnInit(e);
        }
		
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {	}
        #endregion
    }
}
