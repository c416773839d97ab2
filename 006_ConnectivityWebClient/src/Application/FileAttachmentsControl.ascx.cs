/*
 * Lists the manually added attachments of one file version in a single-column grid. Page_Load
 * reads the version id from the query string and titles the page with the file's name. On first
 * load only, it calls IntilizeGrid, which fetches the version's dependencies, turns each one into
 * a row of a one-column DataTable and binds the grid to it. A header click stores the column key
 * and its next sort order in a cookie, and DoColumnSort reads that cookie after each bind to set
 * the grid's sort key, falling back to ascending by file name. Errors are caught and shown in a
 * message box.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using Connectivity.WebClient.Framework;
using Janus.Web.GridEX;
using System.Data;

using Connectivity.Services.Document;
using static Connectivity.Services.Document.FileVersion;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties;


namespace Connectivity.WebClient.Application
{
    public class FileAttachmentsControl : BaseFlatGridControl
    {
        protected Label titleLabel;
        protected GridEX m_associatedGrid;

        /// <summary>
        /// Filled from the gateway in IntilizeGrid, then cleared and set to null once the rows are
        /// built, so it holds data only during that call.
        /// </summary>
        private ArrayList m_fileList = new ArrayList();
        /// <summary>
        /// Receives the attachment table once per request; the grid binds to this set.
        /// </summary>
        private DataSet m_dataSet = new DataSet();
        /// <summary>
        /// New for each control instance and sent as the bc argument of every preview link built
        /// here.
        /// </summary>
        private string m_guidBreadCrumb = Guid.NewGuid().ToString();
        /// <summary>
        /// Zero until parsed from the query string; IntilizeGrid treats zero as not yet read and
        /// parses the id itself.
        /// </summary>
        private long m_fileIterationId = 0;
        /// <summary>
        /// Cookie name shared by the header-click handler, which writes it, and DoColumnSort, which
        /// reads it.
        /// </summary>
        private string COOKIE_SORT = "PSE#FILEATTACHMENTS#Sort";
        #region IBasePage Interface Method Implementations
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Grid data is built only on the first request; postbacks do not rebuild it here.
                if (!IsPostBack)
                {
                    string strIterationId = Request.QueryString["iterationId"];
                    if (strIterationId != null && strIterationId != string.Empty)
                    {
                        // long.Parse throws on non-numeric text, which the catch below shows as a
                        // general error; a missing or empty id raises the ExplorerException
                        // instead.
                        m_fileIterationId = long.Parse(strIterationId);
                    }
                    else
                    {
                        throw new ExplorerException((int)ItemExCode.ITEM_FILEATTACHMENT_INVALIDFILEITERATIONID);
                    }
                    //Show file name in title.
                    string title = string.Format(this.BasePage.GetLocalizedString("IDS_VIEWFILEATTACHMENT_LBLTITLE_TEXT"),
                        this.BasePage.FileGateway.GetFileByVersionId(m_fileIterationId).Name);
                    titleLabel.Text = title;
                    Page.Title = title;

                    IntilizeGrid();
                    // A page index posted by the form is reapplied after binding, but only when it
                    // is above zero and the grid has rows; index 0 leaves the grid on its first
                    // page.
                    if (Request.Form["CurrentPageIndex"] != null)
                    {
                        int pagIndex = int.Parse(Request.Form["CurrentPageIndex"]);
                        if (pagIndex > 0 && m_associatedGrid.RowCount > 0)
                        {
                            m_associatedGrid.GoToPage(pagIndex);
                        }
                    }
                }
                // Attached on every request, postbacks included, so that a header click raised
                // during a postback reaches the handler.
                m_associatedGrid.ColumnHeaderClick += new ColumnActionEventHandler(m_associatedGrid_ColumnHeaderClick);
            }
            catch (Exception ex)
            {
                if (ex is ExplorerException)
                {
                    ExplorerException expE = ex as ExplorerException;
                    // Explorer errors are shown with a redirect to the entity list; other
                    // exceptions are only shown.
                    expE.RedirectToPage = ExplorerException.RedirectIndex.EntityList;
                    ExplorerMessageBox.Show(expE);
                }
                else
                {
                    ExplorerMessageBox.Show(ex);
                }
            }
        }
        #endregion

        #region Private Implementions
        private void IntilizeGrid()
        {
            if (m_fileIterationId == 0)
            {
                string strIterationId = Request.QueryString["iterationId"];
                if (strIterationId != null && strIterationId != string.Empty)
                {
                    m_fileIterationId = long.Parse(strIterationId);
                }
                else
                {
                    throw new ExplorerException((int)FileExCode.FILE_INVALIDFILEID);
                }
            }
            m_fileList = this.BasePage.FileGateway.GetFileAttachmentsByIterationId(m_fileIterationId);
            // Existing columns are cleared so that a repeated call does not add a second file-name
            // column.
            if (m_associatedGrid.RootTable != null)
            {
                m_associatedGrid.RootTable.Columns.Clear();
            }
            else
            {
                m_associatedGrid.RootTable = new GridEXTable();
            }
            m_associatedGrid.KeepSelectionOnSort = false;
            m_associatedGrid.OperationMode = OperationMode.Flat;

            //Set the empty text
            GenericUtil.SetJanusGridEmptyText(m_associatedGrid, this.BasePage.BaseCulture, this.BasePage.GetLocalizedString("IDS_FILEATTACHMENT_NONEITEM"));
            Connectivity.WebClient.Framework.GenericUtil.GlobGridTopPanelText(m_associatedGrid);

            DataTable dtList = new DataTable();
            // The column name must match the grid column's DataMember and Key below and the
            // default key in DoColumnSort.
            dtList.Columns.Add("ClientFileName", System.Type.GetType("System.String"));
            //grid column definitions
            GridEXColumn gridColumn = new GridEXColumn();
            gridColumn = new GridEXColumn();
            gridColumn.DataMember = "ClientFileName";
            gridColumn.Key = "ClientFileName";
            gridColumn.Caption = this.BasePage.GetLocalizedString("IDS_ITEM_GRID_COLUMN_CAPTION_FILE_NAME");
            gridColumn.ColumnType = ColumnType.Text;
            // In print view, clicking the column header does not sort.
            if (Connectivity.WebClient.Framework.GenericUtil.IsPrintView())
            {
                gridColumn.AllowSort = false;
            }
            m_associatedGrid.RootTable.Columns.Add(gridColumn);

            //add style, hyperlink left padding
            gridColumn.HeaderStyle.Appearance = Appearance.Custom;
            gridColumn.HeaderStyle.SetStyleAttribute("padding-left", "5px");
            gridColumn.HeaderStyle.BorderLeftWidth = Unit.Pixel(0);
            gridColumn.HeaderStyle.BorderRightWidth = Unit.Pixel(0);
            gridColumn.HeaderStyle.BorderTopWidth = Unit.Pixel(0);
            gridColumn.CellStyle.Appearance = Appearance.Custom;
            gridColumn.CellStyle.SetStyleAttribute("padding-left", "5px");

            if (m_fileList != null && m_fileList.Count > 0)
            {
                for (int i = 0; i < m_fileList.Count; i++)
                {
                    Dependency dependency = m_fileList[i] as Dependency;
                    // Only dependencies flagged as manually added become rows, so a version with
                    // none of them shows the empty-grid text.
                    if (dependency.IsManulAdd == true)
                    {
                        // insert a new row in the data table that matches the columns established above
                        DataRow dr = dtList.NewRow();
                        // Cloaked children get the localized unavailable text instead of their
                        // name.
                        if (dependency.Child.File.Cloaked == false)
                        {
                            if (!Connectivity.WebClient.Framework.GenericUtil.IsPrintView())
                            {
                                FileRevisionFilter filter = new FileRevisionFilter(this.BasePage.FileGateway);
                                // When the page is limited to released files and this child
                                // version is not a released revision, the link opens the DWF
                                // viewer by file id; otherwise it opens the preview page with
                                // referrer fa and this control's breadcrumb id.
                                if (this.BasePage.IsReleasedFileOnly
                                    && (filter.IsReleasedRevision(dependency.Child.VersionId) == false))
                                {
                                    dr["ClientFileName"] = GenericUtil.HyperlinkString(dependency.Child.Name, "Forms/DwfFileView.aspx?fileid=" + dependency.Child.VersionId, true);
                                }
                                else
                                {
                                    dr["ClientFileName"] = GenericUtil.HyperlinkString(dependency.Child.Name, string.Format("FilePreviewPage.aspx?iterationId={0}&referrer={1}&bc={2}", dependency.Child.VersionId, "fa", m_guidBreadCrumb), false);
                                }
                            }
                            else
                            {
                                // Print view shows the encoded name without a link.
                                dr["ClientFileName"] = GenericUtil.EncodeNoAutoWrapString(dependency.Child.Name);
                            }
                        }
                        else
                        {
                            dr["ClientFileName"] = this.BasePage.GetLocalizedString("UNAVAILABLE_ENTITY_TEXT");
                        }
                        dtList.Rows.Add(dr);
                    }
                }
            }
            if (m_fileList != null) m_fileList.Clear();
            m_fileList = null;
            // Because the DataSet is created with the control, the table is added once per request
            // and DataBind sees only this table.
            m_dataSet.Tables.Add(dtList);

            m_associatedGrid.DataSource = m_dataSet;
            m_associatedGrid.DataBind();

            // Runs after DataBind so that the saved sort key is applied to the columns that were
            // just bound.
            DoColumnSort();
            GenericUtil.FormatGrid(m_associatedGrid, this.BackgroundColor, this.TextColor);
        }

        #region Events
        protected void m_associatedGrid_PageIndexChanged(object sender, PageChangedEventArgs e)
        {
            PageIndex = e.NewPageIndex;
        }

        /// <summary>
        /// stores the clicked column and its new sort order in a cookie
        /// </summary>
        /// <param name="sender"></param>
        protected void m_associatedGrid_ColumnHeaderClick(object sender, ColumnActionEventArgs e)
        {
            Connectivity.WebClient.Framework.GenericUtil util = new Connectivity.WebClient.Framework.GenericUtil();
            // Toggles from the column's current order: none or descending gives ascending, and
            // ascending gives descending.
            SortOrder so = (e.Column.SortOrder == SortOrder.None ||
                e.Column.SortOrder == SortOrder.Descending) ?
                SortOrder.Ascending : SortOrder.Descending;
            // Only the cookie is written here: the grid sorts itself, and DoColumnSort applies the
            // order on a later first load.
            util.SetCookie(COOKIE_SORT, e.Column.Key + "|" + so.ToString());
        }


        /// <summary>
        /// sort the grid based on saved cookies
        /// </summary>
        private void DoColumnSort()
        {
            // Used when the cookie is missing or empty, which gives ascending order by file name.
            string defaultSortKey = "ClientFileName" + "|" + SortOrder.Ascending.ToString();
            Connectivity.WebClient.Framework.GenericUtil util = new Connectivity.WebClient.Framework.GenericUtil();
            string prevColumn = util.GetCookie(COOKIE_SORT);
            if (prevColumn == null || prevColumn == string.Empty)
            {
                prevColumn = defaultSortKey;
            }
            // The cookie holds key|order. For ClientFileName|Descending, indexof is 14 and the key
            // is ClientFileName; Descending fails the case-insensitive match with Ascending, so
            // the grid sorts descending.
            int indexof = prevColumn.IndexOf("|");
            // A value with no separator, a separator at position 0, or an unknown column key
            // leaves the sort keys untouched.
            if (indexof > 0 && m_associatedGrid.RootTable.Columns.Contains(prevColumn.Substring(0, indexof)))
            {
                GridEXColumn column = m_associatedGrid.RootTable.Columns[prevColumn.Substring(0, indexof)];
                GridEXSortKey sortOption = new GridEXSortKey(
                    column,
                    string.Compare(prevColumn.Substring(indexof + 1),
                    Janus.Web.GridEX.SortOrder.Ascending.ToString(), true) == 0 ?
                    Janus.Web.GridEX.SortOrder.Ascending : Janus.Web.GridEX.SortOrder.Descending);

                // Clearing first keeps exactly one sort key on the table.
                m_associatedGrid.RootTable.SortKeys.Clear();
                m_associatedGrid.RootTable.SortKeys.Add(sortOption);
            }
        }

        /// <summary>
        ///this event handle for anything need to do before row binding, prepare data for cells
        /// </summary>
        /// <param name="sender"></param>
        protected void m_grid_FormattingRow(object sender, RowLoadEventArgs e)
        {
            // Row formatting is left entirely to the shared GenericUtil handler.
            Connectivity.WebClient.Framework.GenericUtil.OnFormattingRow(sender, e);
        }

        #endregion
        #endregion
 }
}
