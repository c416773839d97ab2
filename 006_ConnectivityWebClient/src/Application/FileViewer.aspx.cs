using System;
using System.IO;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Xsl;
using Connectivity.Proxies.Utils;
using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;
using Connectivity.Services.Job;
using Connectivity.Shared.Logging;

namespace Connectivity.WebClient.Application
  {
  public class FileViewer : BasePage, IRequiresSessionState
    {
    protected PlaceHolder m_viewerPlaceHolder;
    protected LinkButton LinkButton1;
    protected HtmlForm idViewForm;

    #region Properties

    protected new System.Web.Profile.DefaultProfile Profile
      {
      get { return (System.Web.Profile.DefaultProfile)this.Context.Profile; }
      }

    protected new ASP.global_asax ApplicationInstance
      {
      get { return (ASP.global_asax)this.Context.ApplicationInstance; }
      }

    #endregion

    #region Public Methods

    protected void Page_Load(object sender, System.EventArgs e)
      {
      try
        {
        // Only postbacks build the viewer. A first request renders the page with an empty
        // placeholder.
        if (IsPostBack)
          {
          // Query string with a file id
          string fileIdStr = Request.QueryString["FileId"];

          if (fileIdStr != null)
            {
            // A non-numeric FileId throws here, and the outer catch reports it.
            long fileId = long.Parse(fileIdStr);

            // Get the file object for the given file
            Connectivity.Services.Document.File file = FileGateway.GetFileByVersionId(fileId);
            FileVersion fileVersion = null;
            //check if there the file is a viewable, if so, grab associated dwf file version id
            fileVersion = FileUtil.GetAssociatedDWFFileVersion(FileGateway, file.FileVersion);
            if (fileVersion == null)
              fileVersion = file.FileVersion;

            //throw an exception if this is a cloaked file
            if (fileVersion.File.Cloaked)
              {
              throw new ExplorerException(Convert.ToInt32(FileExCode.FileOperationFail_RecycleBinNotEnabled));
              }
            // Cleared first so that repeated postbacks never stack a second viewer control.
            m_viewerPlaceHolder.Controls.Clear();
            try
              {
              // A failure to load the viewer control is only logged, which leaves the placeholder
              // empty.
              m_viewerPlaceHolder.Controls.Add(LoadControl("../Controls/FileViewsControl.ascx"));
              }
            catch (Exception exp)
              {
              Logger.LogError(exp, "Fail to load FileViewsControl.ascx.");
              }
            }
          }
        }
      catch (Exception ex)
        {
        // Any other failure shows the message, then tries to close the browser window and ends the
        // response.
        ExplorerMessageBox.ShowWithoutBack(ex);
        Response.Write("<script>try { window.close(); } catch(e){}</script>");
        Response.Close();
        }
      }
    #endregion
    }
  }
