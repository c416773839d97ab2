using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Connectivity.WebClient.Application;
using Connectivity.WebClient.Framework;

/// <summary>
/// FileNotFound class is show error message
/// </summary>
public partial class FileNotFound : BasePage
{
    protected void Page_Load(object sender, EventArgs e)
    {
        if (Request.QueryString["error"] != null)
        {
            // The message page HTML-encodes the message when it shows it.
            string str = Request.QueryString["error"].ToString();
            ExplorerMessageBox.ShowPage(str, IconType.Error);
        }
    }
}
