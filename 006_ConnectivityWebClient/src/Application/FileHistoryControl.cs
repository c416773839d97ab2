/*
 * Shows a file's version history. On load it reads the iteration id and the show-all flag from the
 * query string, sets the title and checkbox text, and puts the embedded FileGridControl into
 * FileHistory mode. Rows come from GetFiles, which returns every version when the checkbox is
 * ticked and a filtered list otherwise. The control hands itself out as its own grid provider.
 * Clicking the checkbox calls a ReloadPage script with a URL that carries a showall parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

using static Connectivity.WebClient.Application.ResourceUtil;
using Connectivity.Services.Document;
using Connectivity.Services.Job;
using Connectivity.Services.Item;
using Connectivity.WebClient.Framework;
using Connectivity.Shared.Logging;

using Connectivity.Request;
using Connectivity.Request.Foundation;
using Connectivity.Request.Foundation.Currency;

namespace Connectivity.WebClient.Application
{
	public  class FileHistoryControl : BaseUserControl, IFileGridProvider, IGridProvider, IGridProviderFactory
	{
        #region Constant
        /// <summary>
        /// Query-string key for the show-all flag, read in Page_Load and written into the reload
        /// URL.
        /// </summary>
        private const string cm_showAll = "showall";
        #endregion

        #region Private members
        private long m_fileIterationId;
        private GridState m_gridState;
        #endregion

        #region Control Defination
        protected Label titleLabel;
        protected CheckBox showAllVersion;
        protected FileGridControl m_fileGridControl;
        #endregion

        #region Page life cycle methods
        protected void Page_Load( object sender ,  EventArgs e )
		{
			try
			{
                // The grid state is handed to the grid control before any parsing, so the grid has
                // it even when a later step throws.
                m_gridState = new GridState("FilesHistory");
                m_fileGridControl.GridState = m_gridState;

                // A missing or non-numeric iterationId makes long.Parse throw, and the catch below
                // turns that into a message box.
                m_fileIterationId = long.Parse(Request.QueryString["iterationId"]);
                
                string sAllVersion = Request.QueryString[cm_showAll];
                if (!string.IsNullOrEmpty(sAllVersion))
                {
                    // bool.Parse accepts only true or false in any letter case; other text throws
                    // and is reported the same way.
                    this.showAllVersion.Checked = bool.Parse(sAllVersion);
                }

                string title = string.Format(BasePage.GetLocalizedString("IDS_FILEHISTORY_LBLTITLE_TEXT"), BasePage.FileGateway.GetFileByVersionId(m_fileIterationId).Name);
			    titleLabel.Text = title;

			    string sCheckboxString = BasePage.GetLocalizedString("IDS_FILEHISTORY_CHKBOX_TEXT");
			    showAllVersion.Text = sCheckboxString;

				Page.Title = title;

                m_fileGridControl.FileGridType = FileGridType.FileHistory;

                QueryString query = new QueryString(Request.Url.Query);
                // The showall value is the literal text {showall} in the URL that ReloadPage
                // receives.
                query.Add(FileHistoryControl.cm_showAll, "{showall}");
                string sReloadUrl = this.Request.Url.AbsolutePath + query.ToString();

                // The URL is JavaScript-encoded because it sits inside a single-quoted script
                // literal in the onclick attribute.
                this.showAllVersion.Attributes.Add("onclick", string.Format("ReloadPage('{0}')", System.Web.HttpUtility.JavaScriptStringEncode(sReloadUrl)));
			}
            catch (Exception ex)
            {
                // Explorer errors are shown with a redirect to the item details page; other
                // exceptions are shown without setting one.
                if (ex is ExplorerException)
                {
                    ExplorerException exError = ex as ExplorerException;
                    exError.RedirectToPage = ExplorerException.RedirectIndex.ItemDetails;
                    ExplorerMessageBox.Show(exError);
                }
                else ExplorerMessageBox.Show(ex);
            }
		}
        #endregion

        #region Public properties
        public ArrayList GetFiles()
        {
            // Versions are fetched on every call; the show-all branch returns them in gateway
            // order without sorting.
            List<FileVersion> fileVersions = this.BasePage.FileGateway.GetFileVersionsByIterationId(m_fileIterationId);

            if (showAllVersion.Checked)
            {
                return new ArrayList(fileVersions);
            }
            else
            {
                //show minor revision for the major one version only
                ArrayList versions = new ArrayList();
                // Sorting newest first means lastConsume describes the next newer version each
                // time an entry is checked.
                fileVersions.Sort(new CampareByRevisionAndVersionNumber());
                bool lastConsume = false; 
                foreach (FileVersion fileVersion in fileVersions)
                {
                    // Keeps the tip of each revision, plus a consumable version whose newer
                    // neighbour is not consumable. Example in sorted order: v5 is the tip and not
                    // consumable, v4 and v3 are consumable, and v2 is neither. This keeps v5 and
                    // v4; v3 is dropped because v4 was consumable.
                    if (fileVersion.RevisionInfo.IsTipVersionOfCurrentRevision || (((ILifecycleInfo)fileVersion.LifecycleInfo).IsConsumable && lastConsume == false))
                    {
                        versions.Add(fileVersion);
                    }
                    // Updated for every version, kept or not, and carried across revision
                    // boundaries.
                    lastConsume = ((ILifecycleInfo)fileVersion.LifecycleInfo).IsConsumable;

                }
                return versions;
            }

        }
        #endregion

        #region IGridProviderFactory Members

        public IGridProvider GetGridProvider()
        {
            // The control itself implements IGridProvider, so the factory returns this instance.
            return this as IGridProvider;
        }

        #endregion

        #region Protected Properties

        /// <summary>
        /// Gets the customized profile.
        /// </summary>
        /// <value>The customized profile.</value>
        protected System.Web.Profile.DefaultProfile Profile
        {
            // The direct cast throws if the context profile is not a DefaultProfile.
            get { return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }

        /// <summary>
        /// Gets the application instance.
        /// </summary>
        /// <value>The application instance.</value>
        protected ASP.global_asax ApplicationInstance
        {
            get { return (ASP.global_asax)Context.ApplicationInstance; }
        }
        #endregion
        #region Page color properties
        protected string m_foreColor = string.Empty;
        #endregion
        #region Inner classes

        class CampareByRevisionAndVersionNumber : IComparer<FileVersion>
        {
            #region IComparer<FileVersion> Members

            public int Compare(FileVersion x, FileVersion y)
            {
                // Orders by revision Order, then VersionNumber, both descending because y is
                // compared to x. With orders 2 and 1, the order-2 version comes first; within one
                // revision, version 7 comes before 6.
                float xOrder = x.RevisionInfo.Order;
                float yOrder = y.RevisionInfo.Order;
                if (yOrder != xOrder)
                {
                    return yOrder.CompareTo(xOrder);
                }
                else
                {
                    return y.VersionNumber.CompareTo(x.VersionNumber);
                }
            }
            #endregion
        }
        #endregion
    }
}
