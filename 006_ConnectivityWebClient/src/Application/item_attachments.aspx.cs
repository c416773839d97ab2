/*
 * Lists the files attached to an item revision in a one-column Janus grid. On the first request
 * Page_Load parses "iterationId" and titles the page with the item number. It then builds the grid
 * and moves to the page index posted in CurrentPageIndex. IntilizeGrid fetches the attachments and
 * builds a DataTable with one cell per file, either a hyperlink, plain encoded text or an
 * unavailable marker. It binds that table through a DataSet and formats the grid. On every request
 * the column-header click handler is attached again, and it records the sort column and the next
 * sort order in a cookie.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Janus.Web.GridEX;
using Janus.Web.Data;

using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;
using Connectivity.Services.Item;

namespace Connectivity.WebClient.Application
{
	/// <summary>
	/// Summary description for ItemAttachmentsControl.
	/// </summary>
	public class ItemAttachmentsControl : BaseFlatGridControl
	{
		/// <summary>
		/// Filled by IntilizeGrid, then cleared and set to null once the rows are built.
		/// </summary>
		private List<FileVersion> m_fileList = new List<FileVersion>();

		protected System.Web.UI.WebControls.Label titleLabel;
		protected Janus.Web.GridEX.GridEX m_associatedGrid;
		
		private long m_itemIterationId;
		private System.Data.DataSet m_dataSet = new DataSet();
		/// <summary>
		/// A new GUID for each control instance, passed as the "bc" argument in every preview link
		/// built during this request.
		/// </summary>
		private string m_guidBreadCrumb = Guid.NewGuid().ToString();
		/// <summary>
		/// Cookie name under which the header click handler stores "columnKey|order".
		/// </summary>
		private string COOKIE_SORT = "PSE#ITEMATTACHMENTS#Sort";
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				// The title and grid are built only on the first request. Postbacks rely on the
				// grid's own state.
				if (!IsPostBack)
				{
					string strItemId = Request.QueryString["iterationId"];
					if (strItemId != null && strItemId != String.Empty)
					{
						m_itemIterationId = long.Parse(strItemId);
					}
					else
					{
						throw new ExplorerException((int)ItemExCode.EX_InvalidItemIterationId);
					}
					string titleText = String.Format(BasePage.GetLocalizedString("IDS_ITEMATTACHMENTS_LBLTITLE_TEXT"), BasePage.ItemGateway.GetItemRevisionByItemIterationId(m_itemIterationId).ItemNumber);
					titleLabel.Text = titleText;
					this.Page.Title = titleText;
					
					IntilizeGrid();
					//Kept the paging information when the user press the back button after refresh the page.
					if(Request.Form["CurrentPageIndex"]!=null)
					{
						// int.Parse throws on non-numeric text. The page changes only for an index
						// above 0 when the grid has rows.
						int index = int.Parse(Request.Form["CurrentPageIndex"]);
						if(index>0 && m_associatedGrid.RowCount>0)
							m_associatedGrid.GoToPage(index); 
					}
				}
				// This is outside the IsPostBack check because event handlers are not kept between
				// requests and must be attached on every request.
				m_associatedGrid.ColumnHeaderClick += new ColumnActionEventHandler ( m_associatedGrid_ColumnHeaderClick );
			}	
			catch(Exception ex)
			{
				if(ex is ExplorerException)
				{
					ExplorerException ee=ex as ExplorerException;
					ee.RedirectToPage = ExplorerException.RedirectIndex.MasterPage;
					ExplorerMessageBox.Show(ee);
				}
				else
					ExplorerMessageBox.Show(ex);
			}
		}

		private void IntilizeGrid()
		{
			// Re-reads the query string when the id was not set beforehand. A missing value raises
			// a different error code from the one Page_Load uses.
			if(m_itemIterationId == 0)
			{
				string strItemId = Request.QueryString["iterationId"];
				if(strItemId != null && strItemId != String.Empty)
				{
					m_itemIterationId = long.Parse(strItemId);
				}
				else
				{
					throw new ExplorerException((int)ItemExCode.EX_InvalidItemIdentity);
				}
			}
			
			m_fileList = ItemUtil.GetAttachments(BasePage.FileGateway, BasePage.ItemGateway, m_itemIterationId);

			// Existing columns are cleared, or a new root table is created, so rebuilding does not
			// add a second file name column.
			if(m_associatedGrid.RootTable!=null)
				m_associatedGrid.RootTable.Columns.Clear();
			else 
				m_associatedGrid.RootTable = new GridEXTable();
			m_associatedGrid.KeepSelectionOnSort = false;
			m_associatedGrid.OperationMode = Janus.Web.GridEX.OperationMode.Synchronous;

			GenericUtil.SetJanusGridEmptyText(m_associatedGrid, BasePage.BaseCulture, BasePage.GetLocalizedString("IDS_FILEATTACHMENT_NONEITEM"));
			
			//To purify Grid
			Framework.GenericUtil.GlobGridTopPanelText( m_associatedGrid );
			DataTable m_table = new DataTable();
			m_table.Columns.Add ("ClientFileName", System.Type.GetType ("System.String"));

			GridEXColumn column=new GridEXColumn();
			column.DataMember = "ClientFileName";
			column.Key = "ClientFileName";
			column.Caption = BasePage.GetLocalizedString("IDS_ITEM_GRID_COLUMN_CAPTION_FILE_NAME");
			column.ColumnType = Janus.Web.GridEX.ColumnType.HyperLink;
			// In print view, sorting is turned off for the column.
			if(Framework.GenericUtil.IsPrintView())
			{
				column.AllowSort = false;
			}
			m_associatedGrid.RootTable.Columns.Add(column);
			column.HeaderStyle.Appearance = Appearance.Flat;
			column.HeaderStyle.SetStyleAttribute("padding-left","5px");
			
			column.HeaderStyle.BorderLeftWidth = System.Web.UI.WebControls.Unit.Pixel(0);
			column.HeaderStyle.BorderRightWidth = System.Web.UI.WebControls.Unit.Pixel(0);
			column.HeaderStyle.BorderTopWidth = System.Web.UI.WebControls.Unit.Pixel(0);

			column.CellStyle.Appearance = Appearance.Flat;
			column.CellStyle.SetStyleAttribute("padding-left","5px");
			if(m_fileList!=null && m_fileList.Count>0)
			{
				for (int i=0; i < m_fileList.Count; i++)
				{
					FileVersion fileVersion = m_fileList[i];
					DataRow filerow = m_table.NewRow();
					
					// A cloaked file shows the localized unavailable text instead of its name.
					if(fileVersion.File.Cloaked == false)
					{
						if (!Framework.GenericUtil.IsPrintView())
						{
							FileRevisionFilter fileRevFilter = new FileRevisionFilter(BasePage.FileGateway);
							string strName = String.Format("FilePreviewPage.aspx?iterationId={0}&itemid={1}&referrer={2}&bc={3}", fileVersion.VersionId, m_itemIterationId, "ia", m_guidBreadCrumb);
							string strUrlAddress = String.Format("Forms/DwfFileView.aspx?fileid={0}&itemid={1}", fileVersion.VersionId, m_itemIterationId);
							// The && binds first: (released-only mode and the version is not
							// released) or files are not visible. Either case links to the DWF
							// viewer with the third argument true. For example, with
							// IsFilesVisible false the viewer link is used whatever the release
							// state. Otherwise the link goes to the preview page.
							if(BasePage.IsReleasedFileOnly && (!fileRevFilter.IsReleasedRevision(fileVersion.VersionId))||!BasePage.IsFilesVisible)
							{
								filerow["ClientFileName"] = GenericUtil.HyperlinkString(fileVersion.Name, strUrlAddress, true); 
							}
							else
							{
								filerow["ClientFileName"] = GenericUtil.HyperlinkString(fileVersion.Name, strName, false); 
							}
						}
						else
						{
							// Print view shows the encoded name with no link.
							filerow["ClientFileName"] = GenericUtil.EncodeNoAutoWrapString(fileVersion.Name);
						}
					}
					else
					{
						filerow["ClientFileName"] = BasePage.GetLocalizedString("UNAVAILABLE_ENTITY_TEXT");
					}
					
					m_table.Rows.Add(filerow);
				}
			}
			if(m_fileList!=null)
				m_fileList.Clear();
			m_fileList = null;
			// The table is added to the member DataSet, which becomes the grid's data source.
			m_dataSet.Tables.Add(m_table);
			m_associatedGrid.DataSource = m_dataSet;
			m_associatedGrid.DataBind();
			GenericUtil.FormatGrid(m_associatedGrid, this.BackgroundColor, this.TextColor);
		}

		protected void m_associatedGrid_PageIndexChanged(object sender, Janus.Web.GridEX.PageChangedEventArgs e)
		{
			// Stores the new page index in the inherited PageIndex property.
			PageIndex = e.NewPageIndex;
		}

		protected void m_grid_FormattingRow(object sender, Janus.Web.GridEX.RowLoadEventArgs e)
		{
			Framework.GenericUtil.OnFormattingRow(sender, e);
		}

		protected void m_associatedGrid_ColumnHeaderClick ( object sender, Janus.Web.GridEX.ColumnActionEventArgs e )
		{
			Connectivity.WebClient.Framework.GenericUtil g = new Connectivity.WebClient.Framework.GenericUtil ( );
			// The next order is the reverse of the current one, and an unsorted column counts as
			// ascending. For example, clicking an ascending "ClientFileName" header stores
			// "ClientFileName|Descending".
			SortOrder order = ( e.Column.SortOrder == SortOrder.Ascending || e.Column.SortOrder == SortOrder.NoSort ) ? SortOrder.Descending : SortOrder.Ascending;
			g.SetCookie ( COOKIE_SORT, e.Column.Key + "|" + order.ToString ( ) );
		}
		#region Hide ASP.NET properties
		protected System.Web.Profile.DefaultProfile Profile
		{
			get  {return (System.Web.Profile.DefaultProfile)Context.Profile; }
		}
		protected ASP.global_asax ApplicationInstance
		{
			get  {return (ASP.global_asax)Context.ApplicationInstance; }
		}
		#endregion
		
	}
}
