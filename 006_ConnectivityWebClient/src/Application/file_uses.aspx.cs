/*
 * Shows the files used by one file version in an embedded file tree grid. Page_Load reads the
 * version id from the "iterationId" query string and titles the label and page with that file's
 * name. It then stores the id in view state, and IntilizeGrid reads it back from there to set up
 * the grid. The control hands itself out as its own grid provider. Errors are shown in the message
 * box, and only an ExplorerException gets the History redirect target.
 */
using System;
using System.Web.UI.HtmlControls;

using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
	/// <summary>
	/// Summary description for FilesUsesControl.
	/// </summary>
	public class FileUsesControl : BaseUserControl, IGridProviderFactory, IGridProvider
	{
		#region ASPX Server Controls
        protected System.Web.UI.WebControls.Label titleLabel;
		protected FileTreeListGridControl m_fileTreeListGridControl;
		#endregion

		#region Member Variables
		/// <summary>
		/// File version id taken from the query string. It is 0 when the parameter is missing or
		/// empty.
		/// </summary>
		private long m_fileIterationId;
		protected string m_foreColor=string.Empty;
		#endregion

		#region Event Handling
		protected void Page_Load(object sender, System.EventArgs e)
		{
		    try
			{
				string strParam = Request.QueryString["iterationId"];
				// A missing or empty parameter becomes 0. A non-numeric value makes long.Parse
				// throw, and the catch below shows that error.
				if(strParam != null && strParam != String.Empty)
				{
					m_fileIterationId = long.Parse(strParam);
				}
				else
				{
					m_fileIterationId = 0;
				}
				// The localized format text is filled with the name of the file found for this
				// version id.
				string titleText = String.Format(BasePage.GetLocalizedString("IDS_FILEUSES_LBLTITLE_TEXT"), BasePage.FileGateway.GetFileByVersionId(m_fileIterationId).Name);
				titleLabel.Text = titleText;
				this.Page.Title = titleText;

				// IntilizeGrid reads the id from view state, not from the field, so it has to be
				// stored before that call.
				ViewState["FileIterId"] = m_fileIterationId;
				IntilizeGrid();
			}	
			catch(Exception ex)
			{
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

		#region Private Functions
		private void IntilizeGrid()
		{	
			try
			{
				// The unboxing cast needs the view state entry to hold a long, which Page_Load
				// ensures.
				m_fileIterationId = (long) ViewState["FileIterId"];			
				// An id of 0 means no id was supplied. The exception is caught just below and
				// shown, so the grid is left without an id or persistent object.
				if(m_fileIterationId == 0)
				{
					throw new ExplorerException((int)FileExCode.EX_InvalidFileIdentity);
				}

				m_fileTreeListGridControl.IterationId = m_fileIterationId;
				// No FileTreeType is set here, unlike the where-used control, so the grid keeps
				// its own tree type.
				WebFilePersistentObject persistentObject = new WebFilePersistentObject("FileUses");
				m_fileTreeListGridControl.PersistentObject = persistentObject;
			}
			catch(Exception ex)
			{
				ExplorerMessageBox.Show(ex);
			}
		}
		#endregion

		#region IGridProviderFactory Members
		/// <summary>
		/// The control acts as both factory and provider, so it returns itself.
		/// </summary>
		public IGridProvider GetGridProvider()
		{
			return this;
		}
		#endregion

		#region Hide ASP.NET properties
		/// <summary>
		/// Typed accessors that cast the context's profile and application instance, hiding the
		/// inherited members of the same names.
		/// </summary>
		protected System.Web.Profile.DefaultProfile Profile
		{
			get  {return (System.Web.Profile.DefaultProfile)Context.Profile;}
		}
		protected ASP.global_asax ApplicationInstance
		{
			get  {return (ASP.global_asax)Context.ApplicationInstance;}
		}
		#endregion
	}
}
