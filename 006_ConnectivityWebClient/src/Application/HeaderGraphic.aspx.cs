/*
 * Lets an administrator upload a JPEG or GIF as the header graphic. Page_Load checks the
 * administrator role and sets the localized texts on first load. The Done handler checks both the
 * declared content type and the file extension, deletes the old non-XML files from the upload
 * storage directory, saves the new file there and records its full path under the HeaderGraphic
 * configuration node. A rejected file sets an alert and keeps the user on the page, while every
 * other path returns to Configure.aspx.
 */
namespace Connectivity.WebClient.Application
{
	using System;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
    using System.IO;

    using Connectivity.WebClient.Framework;

	public partial class GraphicUpload : BasePage, IPrintPreviewConsumer
	{
        /// <summary>
        /// Empty until a rejected upload sets it to the localized graphic-type alert.
        /// </summary>
        protected string m_graphicAlert = string.Empty;

		protected void Page_Load(object sender, System.EventArgs e)
		{
            try
            {
                // The same role check as the other configuration pages: a non-administrator gets
                // an ExplorerException, which the catch below shows.
                if (!SecurityGateway.UserHasAdministratorRole())
                {
                    if (IsReferFromLogin)
                    {
                        throw new ExplorerException(
                            Convert.ToInt32(SecurityExCode.NoAdminRights),
                            true);
                    }

                    throw new ExplorerException(
                        Convert.ToInt32(SecurityExCode.NoAdminRights));
                }

                this.Master.NavigationBar.SetActiveButton(NavigationButtonIds.ConfigButtonId);
                this.Master.QuickSearchVisibile = false;

                // The breadcrumb and localized texts are set only on the first request.
                if (!IsPostBack)
                {
                    this.BreadCrumbProvider.Activate(BreadCrumbLabels.ConfigurationEdit.Level,
                                                     BreadCrumbLabels.ConfigurationEdit.Id,
                                                     GetLocalizedString("IDS_CONFIG_HEADER_TEXT"),
                                                     -1);
                    this.displayLabel.Text = GetLocalizedString("IDS_CONFIG_HEADER_TEXT");
                    this.nameLabel.Text = GetLocalizedString("IDS_CONFIG_CONFIGHEADERNOTELABEL_TEXT");
                    this.imageSizeLabel.Text = GetLocalizedString("IDS_CONFIG_CONFIGHEADERIMAGESIZELABEL_TEXT");
                    this.doneBtn.Text = GetLocalizedString("IDS_CUSTOMIZEFORM_OKBTN_TEXT");
                    this.cancelBtn.Text = GetLocalizedString("IDS_CONFIG_CANCELBTN_TEXT");
                    // Accept only limits what the browser offers for choosing; doneBtn_Click still
                    // checks the type itself.
                    this.m_uploadFileField.Accept = "image/pjpeg, image/jpeg, image/gif";
                    this.Page.Title = GetLocalizedString("IDS_CONFIG_HEADER_TEXT");
                }
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
		}

		#region IBasePage Overrides
		public override IBreadCrumbProvider BreadCrumbProvider
		{
			get
			{
                return this.Master.BreadCrumbProvider;
			}
		}
		#endregion

		#region Web Form Designer generated code

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
		}
		#endregion

		#region Event Handling
		protected void doneBtn_Click(Object sender, EventArgs e)
		{
			string strFileName = m_uploadFileField.PostedFile.FileName;
			// With no file chosen the name is empty, so the code goes straight to the redirect.
			if (strFileName != null)
			{
				if (strFileName != string.Empty)
				{
                    string pstrPostFileContentType =
                        m_uploadFileField.PostedFile.ContentType;
                    // ContentType is the type the browser declared for the upload. image/pjpeg is
                    // the JPEG type some browsers send.
                    // The file's extension must also be an image extension, because the file is
                    // saved under its own name.
                    string strExtension = Path.GetExtension(strFileName).ToLower();
                    // Both the content type and the extension must be allowed. For example
                    // "C:\pics\Logo.JPG" sent as image/jpeg passes, because the extension is
                    // lower-cased to ".jpg", but the same file sent as image/png fails.
                    if ((pstrPostFileContentType != "image/pjpeg" &&
                        pstrPostFileContentType != "image/jpeg" &&
                        pstrPostFileContentType != "image/gif") ||
                        (strExtension != ".jpg" &&
                        strExtension != ".jpeg" &&
                        strExtension != ".jpe" &&
                        strExtension != ".jfif" &&
                        strExtension != ".gif"))
                    {
                        m_graphicAlert = GetLocalizedString("IDS_HEADERGRAPHIC_GRAPHICTYPE_ALERT");
                        // Returning before the redirect renders the page again, with
                        // m_graphicAlert set.
                        return;
                    }
					// Save it into config dir
                    DirectoryInfo graphicDirectory = GenericUtil.GetUploadStorageDirectoryInfo(
                        ConfigMgrCommon, BasePSSecurityContext);
                    // Every file in the upload directory except .xml files is deleted before the
                    // save, so earlier graphics are removed.
                    FileInfo[] fileInfos = graphicDirectory.GetFiles();
                    foreach (FileInfo fi in fileInfos)
                    {
                        if (fi.Extension.ToLower() != ".xml")
                        {
                            File.Delete(fi.FullName);
                        }
                    }
                    // Keeps only the name part, so a full client path such as "C:\pics\Logo.JPG"
                    // becomes "Logo.JPG" inside the storage directory.
                    strFileName = Path.GetFileName(strFileName);
                    string destFile = Path.Combine(graphicDirectory.FullName,
						strFileName);
					  
					try
					{
						m_uploadFileField.PostedFile.SaveAs(destFile);
                        // The configuration stores the full destination path, not just the file
                        // name.
                        ConfigMgrCommon.OverWrite("HeaderGraphic",ConfigType.ConfigModule, destFile);
					}
					catch
					{
                        // A failure in either the save or the configuration write is shown with
                        // the NoAdminRights code, and the redirect below still runs.
                        ExplorerMessageBox.Show(new ExplorerException(
                            Convert.ToInt32(SecurityExCode.NoAdminRights)));
					}
				}
			}
			this.Response.Redirect("Configure.aspx");
		}

		protected void cancelBtn_Click(Object sender, EventArgs e)
		{
			this.Response.Redirect("Configure.aspx");
		}		
		#endregion

		#region IPrintPreviewConsumer Implementation
		bool IPrintPreviewConsumer.Enabled
		{
			get
			{
				return false;
			}
		}
		#endregion IPrintPreviewConsumer Implementation

        #region IBasePage recertification overrides

        /// <summary>
        /// Hides the base Profile with the context profile cast to DefaultProfile.
        /// </summary>
        protected new System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile)this.Context.Profile;
            }
        }

        /// <summary>
        /// Hides the base ApplicationInstance with the context's application instance cast to the
        /// global_asax type.
        /// </summary>
        protected new ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }
        }

        #endregion

        #region Master Page

        public Master Master
        {
            get { return (Master)base.Master; }
        } 

        #endregion
	}
}
