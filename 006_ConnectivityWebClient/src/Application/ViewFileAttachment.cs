using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Profile;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.SessionState;
using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for ViewFileAttachment.
    /// </summary>
    public class ViewFileAttachment : BasePage
    {

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // get the item iteration id first
            string strIterationId = Request.QueryString["itemIterationId"];
            long iterationId = 0L;
            if(strIterationId != null && strIterationId != string.Empty)
            {
                // long.Parse throws on a non-numeric id. A missing or empty id raises
                // BoMRowHasNoAttachment instead.
                iterationId = long.Parse(strIterationId);
            }
            else
            {
                // thrw an exception
                throw new ExplorerException(Convert.ToInt32(ItemExCode.BoMRowHasNoAttachment));
            }
            // using the item iteration id get the attachments
            List<FileVersion> files = ItemUtil.GetAttachments(this.FileGateway,this.ItemGateway, iterationId);
           
            // check if any attachments exists
            if (files != null && files.Count != 0)
            {
                string navUrl = string.Empty;
                // check count of attachments
                if (files.Count > 1)
                {
                    // take it to preview page
                    navUrl = string.Format("ItemPreviewPage.aspx?iterationId={0}&cp=3", iterationId);
                }
                else
                {
                    // take it to direct viewing
                    FileVersion file = files[0];
                    navUrl = string.Format("Forms/DwfFileView.aspx?fileid={0}&itemid={1}", file.VersionId, iterationId);

                }

                // Response.Redirect(string) ends the response, so nothing after it runs.
                Response.Redirect(navUrl);

            }
            else
            {
                ExplorerMessageBox.ShowDialog(GetLocalizedString("IDS_FILEATTACHMENT_NONEITEM"), false);
                return;
            }

        }

        protected DefaultProfile Profile
        {
            get { return Context.Profile as DefaultProfile; }
        }

        #region Master Accessor Methods

        /// Typesafe access to Master page and controls

        protected ASP.global_asax ApplicationInstance { get { return this.Context.ApplicationInstance as ASP.global_asax; } }

        #endregion
    }
}
