using System;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Message dialog whose text and icon come from the query.
    /// </summary>
    public class InfoForm : BasePage
    {
        protected System.Web.UI.WebControls.Image m_errIcon;
        protected System.Web.UI.WebControls.Label m_errMsgLable;
        protected HtmlInputButton m_closeButton;
        protected HtmlForm Form1;

        #region Web Form Designer generated code

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Any failure stops filling the page silently. Fields already set keep their values.
            try
            {
                // The icon is a resource key that resolves to an image file name. A missing key
                // falls back to the default entry.
                string _icon = this.Request.QueryString["icon"];

                if (_icon == null)
                    _icon = "ICON_NAME_DEFAULT";

                this.Page.Title = GetLocalizedString("IDS_INFOFORM_TITLE_TEXT");
                m_closeButton.Attributes["Value"] = GetLocalizedString("IDS_INFOFORM_OK_BUTTON_TEXT");

                string _err_msg = string.Empty;
                try
                {
                    // msg is tried first as a numeric exception code. A missing msg converts to 0
                    // rather than failing.
                    int exCode = Convert.ToInt32(this.Request.QueryString["msg"]);
                    _err_msg = ExplorerExceptionParser.GetMessage(exCode);
                }
                catch
                {
                    // Text that is not a number is shown as is, URL-decoded and then HTML-encoded.
                    _err_msg = Server.HtmlEncode(Server.UrlDecode(this.Request.QueryString["msg"]));
                }

                this.m_errMsgLable.Text = _err_msg;
                    
                this.m_errIcon.ImageUrl = Path.Combine(Framework.GenericUtil.GetImagePath(), GetLocalizedString(_icon));
            }
            catch
            {
            }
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
