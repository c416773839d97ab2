using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Frames the file viewer, with an optional warning bar above it, both driven by the same query
    /// values.
    /// </summary>
    public class DwfFileView : BasePage
    {
        protected HtmlGenericControl warningFrame;
        protected HtmlGenericControl fileViewerFrame;
        protected HtmlGenericControl frameSet;

        #region Web Form Designer generated code

        protected void Page_Load(object sender, System.EventArgs e)
        {
            string itemId = this.Request.QueryString["itemid"];
            string fileId = this.Request.QueryString["fileid"];
            string warning = this.Request.QueryString["warning"];

            // Rebuilds the query for the child frames. itemid and warning are added only when
            // present; fileid is always added. itemid=5, fileid=7 and no warning give
            // "itemid=5&fileid=7".
            string queryString = (itemId != null ? "itemid=" + itemId + "&" : string.Empty) +
                                "fileid=" + fileId + 
                                (warning != null ? "&warning=" + warning : string.Empty);

            fileViewerFrame.Attributes["src"] = "FileViewer.aspx?" + queryString;

            // With a warning, the bar takes a 26px row above the viewer. Without one, its frame is
            // removed so the viewer fills the frameset.
            if (warning != null)
            {
                warningFrame.Attributes["src"] = "DwfWarning.aspx?" + queryString;
                frameSet.Attributes["rows"] = "26px, 100%";
            }
            else
                frameSet.Controls.Remove(warningFrame);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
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
    }
}
