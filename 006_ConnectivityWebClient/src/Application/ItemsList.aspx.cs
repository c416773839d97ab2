/*
 * Lists items in a grid narrowed by a filter control. In PreLoad, before Page_Load, one GridState
 * keyed "Items" is created and given to both the grid and the filter control. Page_Load checks
 * item visibility, sets up the breadcrumb, navigation bar and title, and subscribes to the filter
 * event. When a filter is raised it is stored and the grid is refreshed. GetItems searches with
 * the stored filter, building a default one first if none exists. The page returns itself as its
 * own grid provider.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using Connectivity.Services.Document;
using Connectivity.Services.Item;
using Connectivity.WebClient.Framework;
using Connectivity.Services.Job;
using System.Web.UI;

namespace Connectivity.WebClient.Application
{
    public partial class ItemsList : BasePage, IItemGridProvider, IGridProvider, IGridProviderFactory
    {
        /// <summary>
        /// One shared state object lets the grid and the filter control see the same settings.
        /// </summary>
        GridState m_gridState;
        ItemRevisionFilter m_itemFilter;
        
        public ItemsList()
        {
            // Subscribing in the constructor makes the grid state ready before Page_Load runs.
            this.PreLoad += new EventHandler(ItemsList_PreLoad);
        }

        void ItemsList_PreLoad(object sender, EventArgs e)
        {
            m_gridState = new GridState("Items");

            m_itemGridControl.GridState = m_gridState;
            m_itemfilterControl.GridState = m_gridState;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Security check
                if (!IsItemsVisible)
                {
                    if (IsReferFromLogin)
                    {
                        // From login, users without the administrator role get AdministratorOnly;
                        // those with it get UserNoItemPermission.
                        if (!SecurityGateway.UserHasAdministratorRole())
                        {
                            throw new ExplorerException(Convert.ToInt32(SecurityExCode.AdministratorOnly), true);
                        }
                        else
                        {
                            throw new ExplorerException(Convert.ToInt32(SecurityExCode.UserNoItemPermission), true);
                        }
                    }
                    else
                    {
                        throw new ExplorerException(Convert.ToInt32(SecurityExCode.UserNoItemPermission));
                    }
                }

                this.Master.BreadCrumbProvider.Activate(BreadCrumbLabels.ItemList.Level, BreadCrumbLabels.ItemList.Id,
                    GetLocalizedString("IDS_BC_ITEMSLIST"), -1);

                // In print view the button is activated without the current URL.
                if (!Framework.GenericUtil.IsPrintView())
                {
                    this.Master.NavigationBar.SetActiveButton(NavigationButtonIds.ItemsButtonId, this.Request.Url.AbsoluteUri);
                }
                else
                {
                    this.Master.NavigationBar.SetActiveButton(NavigationButtonIds.ItemsButtonId);
                }

                this.Master.NavigationBar.SetVisibleState(NavigationButtonIds.PlotMgrButtonId, false);
                this.Master.QuickSearch.SetActiveSearchField(SearchField.Item);
               
                Title = GetLocalizedString("IDS_TITLE_ITEMSLIST");
                if (!IsPostBack)
                {
                    labelTitle.Text = GetLocalizedString("IDS_ITEMSLIST_LBTITLE_TEXT");
                    DataBind();
                }
               
                // Event subscriptions do not persist between requests, so the handler is attached
                // again on every load, postbacks included; an earlier exception skips it.
                m_itemfilterControl.Filtering += new ItemFilterControl.FilterEventHandler(ItemGridControl_Filtering);
             }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        protected void ItemGridControl_Filtering(ItemRevisionFilter itemFilter)
        {
            m_itemFilter = itemFilter;
            m_itemGridControl.RefreshData();
        }

        #region Implementation of IItemGridProvider

        public List<ItemRevision> GetItems()
        {
            // The field is null when no filter event has run in this request, so the filter
            // control's initial filter is used.
            if (m_itemFilter == null)
            {
                m_itemFilter = m_itemfilterControl.InitializeItemFilter();
            }
            return m_itemFilter.GetItemBySearchConditions(null, IsEffectiveOnly, IsReleasedOnly, null);
        }

        #endregion

        #region IGridProviderFactory Members

        public IGridProvider GetGridProvider()
        {
            // The page itself serves as the grid provider.
            return this;
        }

        #endregion
    }
}
