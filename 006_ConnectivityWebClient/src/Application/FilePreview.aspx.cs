/*
 * Shows the details page for one file version, picked by the iterationId query value. Each load
 * registers five localized tab controls with the content server, all sharing UrlProvider so their
 * links lose the showall parameter. It then sets the navigation state and refuses the request if
 * files are hidden from the user, the id is missing, or only released files may be viewed and this
 * one is not consumable. Any exception raised in Page_Load is caught and shown in the message box
 * instead of propagating. Print-preview queries are answered by the content server.
 */
using System;
using System.Collections.Generic;
using Connectivity.WebClient.Framework;
using Connectivity.Services.Job;
using System.Web.UI;
using Connectivity.Services.Document;
using Connectivity.Request.Foundation.Currency;

namespace Connectivity.WebClient.Application
{
    public partial class FilePreviewPage : BasePage, IPrintPreviewConsumer
    {
        #region Fields
        /// <summary>
        /// Query-string key that UrlProvider strips from every tab URL.
        /// </summary>
        private const string cm_showAll = "showall";

        protected ContentServer idContentServer;
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The nested comparer lets file-preview breadcrumbs for different tabs of the same
                // file stay separate entries.
                idContentServer.InitBreadCrumbService(BreadCrumbLabels.FilePreview, new FileBreadCrumbComparer());

                this.Master.NavigationBar.SetActiveButton(NavigationButtonIds.FilesButtonId);
                this.Master.QuickSearch.SetActiveSearchField(SearchField.File);

                // One delegate is shared by all five tabs, so each tab link is rewritten the same
                // way.
                ContentServer.UrlProviderDelegate urlProvider = UrlProvider;
                idContentServer.AddContent(GetLocalizedString("IDS_FILEPREVIEW_GENERAL"), 
                                           "~/Controls/FileGeneralControl.ascx", true, true, urlProvider);
                idContentServer.AddContent(GetLocalizedString("IDS_FILEPREVIEW_USES"), 
                                           "~/Controls/FileUsesControl.ascx", true, false, urlProvider);
                idContentServer.AddContent(GetLocalizedString("IDS_FILEPREVIEW_VERSIONHISTORY"), 
                                           "~/Controls/FileHistoryControl.ascx", true, false, urlProvider);
                idContentServer.AddContent(GetLocalizedString("IDS_FILEPREVIEW_WHEREUSED"), 
                                           "~/Controls/FileWhereUsedControl.ascx", true, false, urlProvider);
                idContentServer.AddContent(GetLocalizedString("IDS_FILEPREVIEW_ATTACHMENTS"), 
                                           "~/Controls/FileAttachmentsControl.ascx", true, false, urlProvider);

                // Security check 
                if (!IsFilesVisible)
                {
                    // Both branches raise the same error code; the extra true argument is passed
                    // only when the request came from the login page.
                    if (IsReferFromLogin)
                    {
                        throw new ExplorerException(Convert.ToInt32(SecurityExCode.UserNoFilePermission),true);
                    }
                    else
                    {
                        throw new ExplorerException(Convert.ToInt32(SecurityExCode.UserNoFilePermission));
                    }
                }

                // FilePreviewPage should not be accessed directly, without specify the Iteration Id.
                string versionIDStr = Request.QueryString["iterationId"];
                if (string.IsNullOrEmpty(versionIDStr))
                {
                    throw new ExplorerException(Convert.ToInt32(FileExCode.IterationIdRequired));
                }
               
                // A non-numeric or out-of-range id makes long.Parse throw, which the catch below
                // turns into a message box.
                long versionID = long.Parse(versionIDStr);

                // Only released files can be viewed.
                if (IsReleasedFileOnly)
                {
                    // The file is looked up here only for the released-only check; the title step
                    // below fetches it again by the same version id.
                    File file = FileGateway.GetFileByVersionId(versionID);
                    ILifecycleInfo lifecycleInfo = file.LifecycleInfo;
                    if (!lifecycleInfo.IsConsumable)
                    {
                        throw new ExplorerException(Convert.ToInt32(SecurityExCode.AccessDeniedOnlyReleaseFile));
                    }
                }
                                                
                // The title and data binding are set up only on the first request; postbacks keep
                // the existing values.
                if (!IsPostBack)
                {
                    // redefine the page's title
                    Page.Title = GetLocalizedString("IDS_FILE_DETAILS_TITLE") + " : " + FileGateway.GetFileByVersionId(versionID).Name;
                    DataBind();
                }
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        public string UrlProvider(string url)
        {
            // A '?' at index 0 or no '?' at all leaves the URL unchanged. For
            // "Tab.aspx?id=5&showall=1" the path "Tab.aspx" is kept and the query from '?' onward
            // is rebuilt without showall.
            int splitIdx = url.IndexOf('?');
            if (splitIdx > 0)
            {
                QueryString query = new QueryString(url.Substring(splitIdx));
                query.Remove(cm_showAll);
                return url.Substring(0, splitIdx) + query.ToString();
            }

            return url;
        }

        public override IBreadCrumbProvider BreadCrumbProvider
        {
            get
            {
                return this.Master.BreadCrumbProvider;
            }
        }

        /// <summary>
        /// Print-preview state is read straight from the content server.
        /// </summary>
        bool IPrintPreviewConsumer.Enabled
        {
            get { return ((IPrintPreviewConsumer)idContentServer).Enabled; }
        }

        FormData[] IPrintPreviewConsumer.GetFormData()
        {
            return ((IPrintPreviewConsumer)idContentServer).GetFormData();
        }

        protected class FileBreadCrumbComparer : DefaultBreadCrumbComparer, IComparer<BreadCrumb>
        {
            #region IComparer<BreadCrumb> Members

            /// <summary>
            /// Because the class re-declares IComparer&lt;BreadCrumb&gt;, calls through that
            /// interface reach this method rather than the base one. When the base rates two crumbs
            /// equal and both are at the file-preview level, they still count as different (1)
            /// unless their URLs match ignoring case.
            /// </summary>
            public new int Compare(BreadCrumb x, BreadCrumb y)
            {
                int value = base.Compare(x, y);
                if (value == 0 && BreadCrumbLabels.FilePreview.Level == y.Level && BreadCrumbLabels.FilePreview.Level == x.Level)
                {
                    // is the same item and the same tab, 
                    if (string.Compare(x.Url, y.Url, true) == 0)
                    {
                        return 0;
                    }
                    else
                    {
                        // is the same item but not same tab, fix the issue caused by version number in the url
                        return 1;
                    }
                }

                return value;
            }

            #endregion
        }
    }
}
