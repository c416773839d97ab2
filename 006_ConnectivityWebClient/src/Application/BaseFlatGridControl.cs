/*
 * Base class for grid-hosting user controls. It keeps the grid's page index and a sort-ready flag
 * in browser cookies and wires a GridState's getters and setters into a JanusGridDriver. Derived
 * controls set GridState first and then call SetGridStates. In print view the page index is not
 * written, either to the cookie or through the driver.
 */
using System;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Properties;

using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;
using Connectivity.Services.Job;
using Autodesk.Connectivity.WebServices;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Use derived class instead of DataGridControl to avoid coupling between view and flat grid control
    /// </summary>
    public class BaseFlatGridControl : BaseUserControl
    {
        /// <summary>
        /// Cookie names that PageIndex and PreparedForSort read and write through the page's
        /// FrameWorkGenericUtil.
        /// </summary>
        private const string m_pageIndexCookie = "PSExplorer#PageIndex";
        private const string m_gridSortCookie = "PSExplorer#GridSort";
        private GridState m_gridState;

        public GridState GridState
        {
            get { return m_gridState; }
            set { m_gridState = value; }
        }
        // The text to be shown on Grid when no row data
        private string m_gridEmptyText;
        
        public string GridEmptyText
        {
            get{return m_gridEmptyText;}
            set{m_gridEmptyText=value;}
        }

        public bool PreparedForSort
        {
            get
            {
                string value = this.BasePage.FrameWorkGenericUtil.GetCookie(m_gridSortCookie);
                // A missing or empty cookie means false; any other text goes to bool.Parse, which
                // throws unless it reads true or false.
                return ((value != null && value != string.Empty) && bool.Parse(value));
            }
            set
            {
                this.BasePage.FrameWorkGenericUtil.SetCookie(m_gridSortCookie, value.ToString());
            }
        }
        public int PageIndex
        {
            get
            {
                string value = this.BasePage.FrameWorkGenericUtil.GetCookie(m_pageIndexCookie);
                // Defaults to 1 when the cookie is absent or empty; non-numeric text makes
                // int.Parse throw.
                return ((value != null && value != string.Empty) ? int.Parse(value) : 1);
            }
            set
            {
                if (!Framework.GenericUtil.IsPrintView())
                {
                    this.BasePage.FrameWorkGenericUtil.SetCookie(m_pageIndexCookie, value.ToString());
                }
            }
        }

        #region Constructors
        public BaseFlatGridControl()
        { }
        #endregion Constructors

        #region Protected Methods
        protected virtual void SetGridStates(JanusGridDriver gridDriver,string columnInfo)
        {
            if( null == GridState)
                return;

            // An empty stored sort column falls back to columnInfo, so the grid starts sorted by
            // the caller's default column.
            if(String.Empty == GridState.GetSortColumn())
                GridState.SetSortColumn(columnInfo); 
      
            gridDriver.GetPageIndex = this.GridState.GetPageIndex;
            gridDriver.GetSortColumn = this.GridState.GetSortColumn;
            gridDriver.SetSortColumn = this.GridState.SetSortColumn;
            // Print view leaves SetPageIndex unassigned, so paging while printing is not written
            // back to the GridState.
            if (!Framework.GenericUtil.IsPrintView())
            {
                gridDriver.SetPageIndex = this.GridState.SetPageIndex;
            }
        }
        #endregion
    }
}
