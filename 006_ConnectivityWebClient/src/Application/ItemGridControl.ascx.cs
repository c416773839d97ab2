/*
 * Shows a Janus grid of item revisions, fetched from the host page through IGridProviderFactory.
 * It renders only when the server supports items and items are visible. Sorting is handled by
 * hand: a header click toggles the order and reloads the data. ItemGateway.ItemNumber, when
 * non-zero, makes that column sort descending. Data loads on first request and on each header
 * click.
 */
using System;
using System.Web.UI.WebControls;
using Connectivity.WebClient.Framework;
using Janus.Web.GridEX;
using System.Collections.Generic;
using Connectivity.Services.Item;

namespace Connectivity.WebClient.Application
{
    public partial class ItemGridControl : BaseFlatGridControl
    {        
        private string m_referrerUrl = string.Empty;

        // Properties
        protected bool m_isEffectiveOnly = true;
        protected bool m_isReleasedOnly = true;
        /// <summary>
        /// Replaced in Page_Load by a driver bound to m_gridEx; if Page_Load returns early, this
        /// unbound instance stays.
        /// </summary>
        private JanusGridDriver m_gridDriver = new JanusGridDriver();

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                if (!this.BasePage.IsProductstreamServer || !this.BasePage.IsItemsVisible)
                {
                    return;
                }

                m_gridDriver = new JanusGridDriver(m_gridEx);

                // Automatic sorting is off because the click handler below sets the sort and
                // reloads the data itself.
                m_gridEx.AutomaticSort = false;
                m_gridEx.ColumnHeaderClick += new Janus.Web.GridEX.ColumnActionEventHandler(m_gridEx_ColumnHeaderClick);
                m_isEffectiveOnly = this.BasePage.IsEffectiveOnly;
                m_isReleasedOnly = this.BasePage.IsReleasedOnly;
                if (ItemGateway.ItemNumber != 0)
                {
                    // The sort state is "columnId|Descending", e.g. ItemNumber 5 gives
                    // "5|Descending".
                    string strSortAndColl = string.Format("{0}{1}", ItemGateway.ItemNumber, "|Descending");
                    SetGridStates(m_gridDriver, strSortAndColl);
                }
                // Show item revisions
                if (!IsPostBack)
                {
                    RefreshData();
                }
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        private void m_gridEx_ColumnHeaderClick(object sender, ColumnActionEventArgs e)
        {
            // Ascending or None becomes Descending, and Descending becomes Ascending; e.g. a click
            // on column "Rev" sorted Descending sends "Rev|Ascending".
            SortOrder order = (e.Column.SortOrder == SortOrder.Ascending || e.Column.SortOrder == SortOrder.None) ? SortOrder.Descending : SortOrder.Ascending;
            string strSortAndColl = string.Format("{0}{1}", e.Column.Key, "|" + order.ToString());
            m_gridDriver.SetSortColumn.Invoke(strSortAndColl);
            RefreshData();
        }

        private void Populate(List<ItemRevision> revisions)
        {
            GenericUtil.SetJanusGridEmptyText(m_gridEx, this.BasePage.BaseCulture, GridEmptyText);
            WebItemObjectType webPropProvider = new WebItemObjectType(this.BasePage.VDFConnection);
            WebItemPersistentObject persistObject = new WebItemPersistentObject("ItemList");

            // Create ItemDataGenerator
            ItemDataGenerator dataGenerator = new ItemDataGenerator(m_referrerUrl, revisions, webPropProvider, persistObject);            
            // The context is set before Ascending is changed and before ShowGrid, so the grid is
            // drawn with the generator fully set up.
            m_gridDriver.SetContext(dataGenerator);

            dataGenerator.Ascending = true;
            // Init the grid
            m_gridDriver.ShowGrid();
            GenericUtil.FormatGrid(m_gridEx, this.BackgroundColor, this.TextColor);
        }
        private List<ItemRevision> GetItemRevisionsByRequest()
        {
            // The host page must implement IGridProviderFactory and return an IItemGridProvider,
            // or these casts throw; the page type name also gives the referrer code.
            IGridProviderFactory factory = (IGridProviderFactory)this.Page;
            m_referrerUrl = DistinguishReferrer(factory.ToString());
            IItemGridProvider rawData = (IItemGridProvider)factory.GetGridProvider();
            return rawData.GetItems();
        }

        public void RefreshData()
        {
            // If ItemNumber == 0, it means client has not click a number hyperlink on itemslistpage
            // In that case, after get real data, the sort states are set.
            bool bInitSortStates = (ItemGateway.ItemNumber == 0);
            List<ItemRevision> revisions = GetItemRevisionsByRequest();
            if (bInitSortStates)
            {
                // ItemGateway.ItemNumber is read again here, after the fetch, instead of reusing
                // the value checked before it.
                string strSortAndColl = string.Format("{0}{1}", ItemGateway.ItemNumber, "|Descending");
                SetGridStates(m_gridDriver, strSortAndColl);
            }
            if (revisions != null)
            {
                Populate(revisions);
                revisions.Clear();
                revisions = null;
            }
        }

        /// <summary>
        /// The text of the host page type picks the code: the advanced search form gives "sr", the
        /// items list gives "il", and any other page gives an empty string.
        /// </summary>
        private string DistinguishReferrer(string factory)
        {
            switch (factory)
            {
                case "ASP.advancedsearchform_aspx":
                    return "sr";
                case "ASP.itemslist_aspx":
                    return "il";
            }
            return string.Empty;
        }
    }
}
