/*
 * Shows file versions in a GridEX through a JanusGridDriver, either as a folder's file list or as
 * a file's history. Page_Load looks for an IGridProviderFactory on the page, or else on the parent
 * control, and derives a referrer code from its type name. On first load, RefreshData asks the
 * factory's provider for files, and Populate hands them to the driver wrapped in a
 * FileDataGenerator. Header clicks pass the column key and next sort order to the driver. For the
 * advanced search referrer the grid does not sort itself, so a header click reloads the data
 * instead.
 */
using System;
using System.Collections;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Connectivity.WebClient.Framework;
using Janus.Web.GridEX;
using Connectivity.Services.Document;
using static Connectivity.Services.Document.FileVersion;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// a UserControl for Grid with attached file column
    /// </summary>
    public class FileGridControl : BaseFlatGridControl
    {
        protected GridEX m_gridEx;

        /// <summary>
        /// Set through FileGridType before Page_Load; it names the persisted grid settings and
        /// picks the folder and history behavior in Populate.
        /// </summary>
        private string m_fileGridType = "FileList";
        /// <summary>
        /// should be set in pageload of the inherited control
        /// </summary>
        public FileGridType FileGridType
        {
            set
            {
                switch (value)
                {
                    // Any value other than FileHistory, the default case included, maps to
                    // FileList.
                    case FileGridType.FileList:
                    default:
                        m_fileGridType = "FileList";
                        break;
                    case FileGridType.FileHistory:
                        m_fileGridType = "FileHistory";
                        break;
                }
            }
        }

        private string m_referrerUrl = string .Empty;
        private IGridProviderFactory m_factory;
        private string m_guidBreadCrumb = Guid.NewGuid().ToString();
        /// <summary>
        /// Replaced in Page_Load by a driver bound to m_gridEx.
        /// </summary>
        private JanusGridDriver m_gridDriver = new JanusGridDriver();

        #region IBasePage Interface Method Implementations
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                m_gridDriver = new JanusGridDriver(m_gridEx);
                // The page is checked before the parent, so a factory page takes precedence over a
                // factory parent control.
                if (this.Page is IGridProviderFactory)
                {
                    m_factory = this.Page as IGridProviderFactory;
                }
                else if (this.Parent is IGridProviderFactory)
                {
                    m_factory = this.Parent as IGridProviderFactory;
                }
                else
                {
                    Trace.Write("No page or control is a IGridProviderFactory!");
                }

                // The factory's ToString gives its runtime type name, which DistinguishReferrer
                // maps to sr, fl or an empty string.
                m_referrerUrl = DistinguishReferrer(m_factory.ToString());
                if (m_referrerUrl == "sr")
                {
                    m_gridEx.AutomaticSort = false;
                }
                m_gridEx.ColumnHeaderClick += new ColumnActionEventHandler(m_gridEx_ColumnHeaderClick);

                if (Connectivity.WebClient.Framework.FileGateway.FileName != 0)
                {
                    string key = string.Format("{0}{1}", Connectivity.WebClient.Framework.FileGateway.FileName, "|" + SortOrder.Ascending.ToString());
                    SetGridStates(m_gridDriver, key);
                }
                if (!IsPostBack)
                {
                    RefreshData();
                }
            }
            catch (System.Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        private void m_gridEx_ColumnHeaderClick(object sender, ColumnActionEventArgs e)
        {
            SortOrder so = (e.Column.SortOrder == Janus.Web.GridEX.SortOrder.None ||
                e.Column.SortOrder == Janus.Web.GridEX.SortOrder.Descending) ?
                Janus.Web.GridEX.SortOrder.Ascending : Janus.Web.GridEX.SortOrder.Descending;

            // The key has the form column|order, for example Name|Descending after a click on an
            // ascending Name column.
            string key = string.Format("{0}{1}", e.Column.Key, "|" + so.ToString());
            m_gridDriver.SetSortColumn(key);
            // Because automatic sort is off for search results, the new order only shows once the
            // data is reloaded.
            if (m_referrerUrl == "sr")
            {
                RefreshData();
            }
        }
        #endregion
        #region Public Methods
        public void RefreshData()
        {
            IFileGridProvider provider = (IFileGridProvider)m_factory.GetGridProvider();
            ArrayList files = provider.GetFiles();
            if (files != null)
            {
                Populate(files);
                // The list is cleared once the driver has its data.
                files.Clear();
                files = null;
            }
        }
        #endregion
        #region Private Implementations
        /// <summary>
        /// Fill and bind the grid
        /// </summary>
        /// <param name="versions">arraylist of file versions</param>
        private void Populate(ArrayList versions)
        {
            GenericUtil.SetJanusGridEmptyText(m_gridEx, BasePage.BaseCulture, GridEmptyText);
            WebFileObjectType fileObjectType = new WebFileObjectType(this.BasePage.VDFConnection);
            WebFilePersistentObject configObject = new WebFilePersistentObject(m_fileGridType);
            FileDataGenerator source = new FileDataGenerator(this.m_referrerUrl,
                versions, fileObjectType, configObject);
            string strFolderId = Request.QueryString["FolderId"];
            // A FolderId in the query string takes precedence for both grid types; the root-folder
            // fallback applies only to file lists.
            if (strFolderId != null && strFolderId != string.Empty)
            {
                source.FolderId = long.Parse(strFolderId);
            }
            else if (m_fileGridType == "FileList")
            {
                // without a folder asked for, the list shows the vault's root folder
                source.FolderId = BasePage.FileGateway.GetRootFolder().Id;
            }

            // History lists show file names without links, in descending order.
            if (m_fileGridType == "FileHistory")
            {
                source.ShowFileNameAsLink = false;
                source.Ascending = false;
            }
            m_gridDriver.SetContext(source);
            m_gridDriver.ShowGrid();

            GenericUtil.FormatGrid(m_gridEx, this.BackgroundColor, this.TextColor);
        }

        private string DistinguishReferrer(string factory)
        {
            switch (factory)
            {
                // ASP.NET names compiled page classes ASP.<page>_aspx, so these cases match the
                // advanced search page and the file list page.
                case "ASP.advancedsearchform_aspx":
                    return "sr";
                case "ASP.fileslist_aspx":
                    return "fl";
            }
            return string.Empty;
        }
        #endregion
    }
}
