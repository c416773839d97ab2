/*
 * Pops the breadcrumb whose Guid is in "bc" and exposes the "gb" count minus one as GoBackCount. A
 * missing "gb" converts to 0, which gives "-1".
 */
using System;
using System.Web;
using System.Web.UI;
using Connectivity.WebClient.Application;
using Connectivity.WebClient.Framework;

public partial class BreadCrumbMgr : BasePage
{
    private int m_goBackCounter = -1;

    protected void Page_Load(object sender, System.EventArgs e)
    {
        BreadCrumbs breadCrumbs = BreadCrumbs.Load();

        // A missing or malformed "bc" value makes the Guid constructor throw, because nothing here
        // catches it.
        Guid breadcrumb = new Guid(Request.QueryString["bc"]);
        breadCrumbs.Pop(breadcrumb);

        m_goBackCounter = Convert.ToInt32(Request.QueryString["gb"]);
        --m_goBackCounter;
    }

    protected string GoBackCount
    {
        get { return m_goBackCounter.ToString(); }
    }
}
