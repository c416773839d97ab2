using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace Connectivity.WebClient.Application
{
	public class DwfWarning : BasePage, IRequiresSessionState
	{
        protected HtmlForm form1;

        protected new System.Web.Profile.DefaultProfile Profile
            {
            get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
            }

        protected new ASP.global_asax ApplicationInstance
            {
            get { return (ASP.global_asax)this.Context.ApplicationInstance; }
            }

        private string m_warningMessage = string.Empty;
		protected void Page_Load(object sender, System.EventArgs e)
		{
			if( Request.QueryString["warning"] != null )
			{
				// The text is URL-decoded and then HTML-encoded, so the page shows it as literal
				// text. When the "warning" parameter is absent, the message stays empty.
				m_warningMessage = HttpUtility.HtmlEncode(System.Web.HttpContext.Current.Server.UrlDecode(Request.QueryString["warning"].ToString()));
			}
		}

		protected string WarningMessage
		{
			get { return m_warningMessage; }
		}
	}
}
