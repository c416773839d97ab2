/*
 * Shows where one file version is used, through an embedded file tree grid set to the where-used
 * tree type. Page_Load parses "iterationId" from the query string and titles the label and page
 * with the file's name. It stores the id in view state and calls IntilizeGrid, which reads it
 * back, rejects 0, and hands the grid the id, the tree type and a "FileWhereUsed" persistent
 * object. After that the control's text color is copied into m_foreColor. The control serves as
 * its own grid provider.
 */
using System;
using System.Web.UI.HtmlControls;

using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
	/// <summary>
	/// Summary description for FileWhereUsedControl.
	/// </summary>
	public class FileWhereUsedControl : BaseUserControl, IGridProviderFactory, IGridProvider
	{
		#region ASPX Server Controls
        protected System.Web.UI.WebControls.Label titleLabel;
		protected FileTreeListGridControl m_fileTreeListGridControl;
		#endregion

		#region Hide ASP.NET properties
		/// <summary>
		/// Typed accessors that cast the context's profile and application instance, hiding the
		/// inherited members of the same names.
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get  {return (System.Web.Profile.DefaultProfile)Context.Profile; }
		}
		protected ASP.global_asax ApplicationInstance
		{
			get  {return (ASP.global_asax)Context.ApplicationInstance; }
		}
		#endregion

		#region Member Variables
		/// <summary>
		/// File version id from the query string, or 0 when the parameter is absent or empty.
		/// </summary>
		private long m_fileIterationId;
		/// <summary>
		/// Receives TextColor only after the grid setup. It stays empty if Page_Load throws before
		/// reaching that step.
		/// </summary>
		protected string m_foreColor=string.Empty;
		#endregion

		#region Event Handling
		protected void Page_Load(object sender, System.EventArgs e)
		{
			try
			{
				string strParam = Request.QueryString["iterationId"];
				// An empty or missing parameter gives 0. Non-numeric text makes long.Parse throw
				// into the catch below.
				if(strParam != null && strParam != String.Empty)
				{
					m_fileIterationId = long.Parse(strParam);
				}
				else
				{
					m_fileIterationId = 0;
				}
				string titleText = String.Format(BasePage.GetLocalizedString("IDS_FILEWHEREUSED_LBLTITLE_TEXT"), BasePage.FileGateway.GetFileByVersionId(m_fileIterationId).Name);
				titleLabel.Text = titleText;
				this.Page.Title = titleText;

				// IntilizeGrid takes the id from view state, so it must be written here first.
				ViewState["FileIterId"] = m_fileIterationId;
				IntilizeGrid();
				m_foreColor = TextColor;
			}	
			catch(Exception ex)
			{
				// Only an ExplorerException gets the History redirect target. Any other exception
				// is shown as it is.
				if(ex is ExplorerException)
				{
					ExplorerException ee = ex as ExplorerException;
                    ee.RedirectToPage = ExplorerException.RedirectIndex.History;
                    ExplorerMessageBox.Show(ee);
				}
				else
					ExplorerMessageBox.Show(ex);
			}
		}
		#endregion

        #region IGridProviderFactory Members
		/// <summary>
		/// Returns itself because the control implements both interfaces.
		/// </summary>
		public IGridProvider GetGridProvider()
		{
			return this;
		}
		#endregion

		#region Private Functions
		private void IntilizeGrid()
		{	
			try
			{
				// The unboxing cast relies on Page_Load having stored a long under this key.
				m_fileIterationId = (long) ViewState["FileIterId"];			
				if(m_fileIterationId == 0)
				{
					// This is caught by the local handler and shown, so the grid gets no id, tree
					// type or persistent object.
					throw new ExplorerException((int)FileExCode.EX_InvalidFileIdentity);
				}
				m_fileTreeListGridControl.IterationId = m_fileIterationId;
				// Selecting WhereUsed is the only setup that differs from the file-uses control,
				// apart from the persistent object key.
				m_fileTreeListGridControl.FileTreeType = TreeType.WhereUsed;
				WebFilePersistentObject persistentObject = new WebFilePersistentObject("FileWhereUsed");
				m_fileTreeListGridControl.PersistentObject = persistentObject;
			}
			catch(Exception ex)
			{
				ExplorerMessageBox.Show(ex);
			}
		}
		#endregion
	}
}
