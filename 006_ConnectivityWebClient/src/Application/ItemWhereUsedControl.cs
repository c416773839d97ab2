/*
 * Shows where an item revision is used. It reads an item iteration id from the query string,
 * checks that it is the current iteration of its revision, sets the title and configures the
 * embedded ItemTreeListGridControl as a where-used tree. When the requested iteration is not the
 * one listed for its revision, it writes a script that reloads the page with that iteration's id
 * and skips the grid setup. Missing parameters and gateway errors are shown in a message box that
 * points to advanced search.
 */
using System;
using Connectivity.Services.Document;
using Connectivity.Services.Item;
using Connectivity.WebClient.Framework;
namespace Connectivity.WebClient.Application
{
    public class ItemWhereUsedControl : BaseUserControl, IGridProviderFactory, IGridProvider
    {
        #region Defines
        protected long m_itemIterationId;
        private long m_itemMasterId;
        protected System.Web.UI.WebControls.Label titleLabel;
        protected ItemTreeListGridControl m_whereUsed;
        /// <summary>
        /// Query-string key that is read on load and rewritten when redirecting to the current
        /// iteration.
        /// </summary>
        private const string cm_iterationId = "iterationid";
        #endregion
        #region Page_Load
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Get parameters from query string

                string sIterationId = Request.QueryString[cm_iterationId];
                // A missing or empty id raises the missing-parameter ExplorerException, handled by
                // the catch below; a non-numeric id makes long.Parse throw instead.
                if ((null != sIterationId) && (sIterationId != string.Empty))
                {
                    m_itemIterationId = long.Parse(sIterationId);
                }
                else
                {
                    throw new ExplorerException((int)ItemExCode.Error_Operation_Missing_Param);
                }
                ItemRevision itemRevision = BasePage.ItemGateway.GetItemRevisionByItemIterationId(m_itemIterationId);

                System.Collections.Generic.List<ItemRevision> itemRevisionHistory = BasePage.ItemGateway.GetItemRevisionHistory(itemRevision);
                // itemIterationId is the current item iteration of the current item revision
                foreach (ItemRevision itemHistory in itemRevisionHistory)
                {
                    // Only the first history entry with the same revision is examined, because
                    // both branches leave the loop.
                    if (itemHistory.Revision == itemRevision.Revision)
                    {
                        if (itemHistory.IterationID == m_itemIterationId)
                        {
                            break;
                        }
                        else
                        {
                            // Example: a request for iteration 40 whose revision entry shows
                            // iteration 42 loads this page again with iterationid=42.
                            // location.replace keeps the outdated URL out of browser history.
                            QueryString query = new QueryString(Request.Url.Query);
                            query.Add(cm_iterationId, itemHistory.IterationID.ToString());
                            this.Page.Response.Write("<script>location.replace('" + System.Web.HttpUtility.JavaScriptStringEncode(Request.Url.AbsolutePath + query.ToString()) + "');</script>");
                            // Returning here skips the title and grid setup for this request.
                            return;
                        }
                    }
                }
                // The revision is fetched again by the same id to get its item number.
                string title = string.Format(BasePage.GetLocalizedString("IDS_ITEMWHEREUSED_LBLTITLE_TEXT"),
                    BasePage.ItemGateway.GetItemRevisionByItemIterationId(m_itemIterationId).ItemNumber);
                titleLabel.Text = title;

                Page.Title = title;
                IntilizeGrid();
            }
            catch (Exception ex)
            {
                if (ex is ExplorerException)
                {
                    ExplorerException exError = ex as ExplorerException;
                    exError.RedirectToPage = ExplorerException.RedirectIndex.AdvancedSearch;
                    ExplorerMessageBox.Show(exError);
                }
                else ExplorerMessageBox.Show(ex);
            }
        }
        #endregion
        #region Private Methods
        private void IntilizeGrid()
        {
            // The tree grid gets the iteration id, the WhereUsed tree type and a persistent object
            // keyed ItemWhereUsed, all set during load.
            m_whereUsed.ItemIterationId = m_itemIterationId;
            m_whereUsed.ItemTreeType = TreeType.WhereUsed;
            WebItemPersistentObject psObj = new WebItemPersistentObject("ItemWhereUsed");
            m_whereUsed.PersistentObject = psObj;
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
    }
}
