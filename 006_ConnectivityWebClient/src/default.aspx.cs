/*
 * Routes the visitor on load to the items list, a files page or the login page, depending on
 * inherited flags, and shows any exception in a message box.
 */
using Connectivity.WebClient.Application;
using Connectivity.WebClient.Framework;
using System;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

public class _default : Connectivity.WebClient.Application.BasePage, System.Web.SessionState.IRequiresSessionState
{
  protected System.Web.Profile.DefaultProfile Profile
  {
    get => (System.Web.Profile.DefaultProfile) this.Context.Profile;
  }

  protected ASP.global_asax ApplicationInstance => (ASP.global_asax) this.Context.ApplicationInstance;

  public Master Master => (Master) base.Master;

  protected void Page_Load(object sender, EventArgs e)
  {
    try
    {
      // The items list needs all three flags to be true; otherwise visible files or arrival from
      // login lead to the files page.
      if (this.IsProductstreamServer && this.UserHasItemPermission && this.IsItemsVisible)
        this.Response.Redirect("itemslist.aspx", false);
      else if (this.IsFilesVisible || this.IsReferFromLogin)
      {
        string buttonUrl = this.Master.NavigationBar.GetButtonUrl(NavigationButtonIds.FilesButtonId);
        // An empty navigation bar URL falls back to the default files list.
        if (buttonUrl == string.Empty)
          buttonUrl = "fileslist.aspx";
        // Passing false lets the current request finish instead of ending it here.
        this.Response.Redirect(buttonUrl, false);
      }
      else
        this.Response.Redirect("login.aspx");
    }
    catch (Exception ex)
    {
      ExplorerMessageBox.Show(ex);
    }
  }
}
