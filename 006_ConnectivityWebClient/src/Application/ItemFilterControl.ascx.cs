/*
 * Builds the item filter bar: a timeframe list, an item type list and a lifecycle state list whose
 * entries depend on the vault's effective-only and released-only settings. When a GridState is
 * given, earlier choices are restored through its GetFilterIndex delegate. The Go button saves the
 * current choices through SetFilterIndex before raising Filtering. Subscribers receive an
 * ItemRevisionFilter built from the lists at that moment. Nothing is set up when the server is not
 * a Productstream server or items are hidden.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using Connectivity.Services.Item;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities;
using Autodesk.DataManagement.Client.Framework.Vault;

using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    public class ItemFilterControl : BaseUserControl
    {
        /// <summary>
        /// Raised with the current item filter when the user applies the filter.
        /// </summary>
        /// <param name="itemFilter">the item filter</param>
        public delegate void FilterEventHandler(ItemRevisionFilter itemFilter);

        /// <summary>
        /// Bound in Page_Load only when GridState is set; while it is null, no earlier choice is
        /// restored.
        /// </summary>
        private GridState.GetFilterIndexDelegate GetFilterIndex;
        /// <summary>
        /// Left null in print view, so Go then saves nothing and only raises Filtering.
        /// </summary>
        private GridState.SetFilterIndexDelegate SetFilterIndex;
        /// <summary>
        /// When true, the filter is built with LIFECYCLEONLY instead of ALL.
        /// </summary>
        protected bool m_filterLifecycleOnly;
        private GridState m_gridState;

        protected Label lableTimeframe;
        protected DropDownList timeframeListView;
        protected Label lableType;
        protected DropDownList typeListView;
        protected HtmlGenericControl viewFilterDiv;
        protected Label labelLifeCycle;
        protected DropDownList dropDownListFilter;
        protected HtmlGenericControl filter;
        protected Button btnGo;
        protected HtmlGenericControl itemfilterGroup;

        #region User Defined Events
        /// <summary>
        /// FilteringEvent
        /// </summary>
        public event FilterEventHandler Filtering;
        #endregion

        #region User Defined Propertys
        /// <summary>
        /// whether filter lifecycle only
        /// </summary>
        public bool FilterLifecycleOnly
        {
            set
            {
                m_filterLifecycleOnly = value;
                // Lifecycle-only mode hides the timeframe and type lists.
                viewFilterDiv.Visible = !value;
            }
        }

        /// <summary>
        /// Gets or sets the grid state.
        /// </summary>
        /// <value>The grid state.</value>
        public GridState GridState
        {
            get { return m_gridState; }
            set { m_gridState = value; }
        }
        #endregion

        #region IBaseUserControl Interface Method Implementations
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The early return skips binding the delegates and filling the lists.
                if (!this.BasePage.IsProductstreamServer || !this.BasePage.IsItemsVisible)
                {
                    return;
                }

                // GridState must be assigned before this runs for earlier choices to be restored
                // or saved.
                if (GridState != null)
                {
                    this.GetFilterIndex = new GridState.GetFilterIndexDelegate(this.GridState.GetFilterIndex);
                    if (!Connectivity.WebClient.Framework.GenericUtil.IsPrintView())
                    {
                        this.SetFilterIndex = new GridState.SetFilterIndexDelegate(this.GridState.SetFilterIndex);
                    }
                }
                
                // The lists are filled on the first request only; the Go postback reads the
                // choices made in them.
                if (!IsPostBack)
                {
                    this.labelLifeCycle.Text = this.BasePage.GetLocalizedString("IDS_ITEMSLIST_LABELLIFCYCLE_TEXT");
                    this.lableTimeframe.Text = this.BasePage.GetLocalizedString("IDS_ITEMSLIST_LABELTIMEFRAME_TEXT");
                    this.lableType.Text = this.BasePage.GetLocalizedString("IDS_ITEMSLIST_LABELTYPE_TEXT");
                    this.btnGo.Text = this.BasePage.GetLocalizedString("IDS_ITEMSEARCH_GO_BTN_TEXT");

                    InitializeViewFilter();
                    InitializeLifecycleFilter();
                }
                // Hide the lifecycle part in the ItemFilter once the vault setting is EffectiveOnly plus ReleasedOnly
                if (this.BasePage.IsEffectiveOnly && this.BasePage.IsReleasedOnly)
                {
                    filter.Visible = false;
                }
                else
                {
                    filter.Visible = true;
                }
                // The whole group is hidden only when both the view part and the lifecycle part
                // are hidden.
                this.itemfilterGroup.Visible = this.filter.Visible || this.viewFilterDiv.Visible;
            }
            catch (System.Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }
        #endregion
        #region Private Methods
        protected void OnFiltering()
        {
            // With no subscriber, the filter is not built at all.
            if (Filtering != null)
            {
                Filtering(InitializeItemFilter());
            }
        }

        /// <summary>
        /// initialize item filter.
        /// </summary>
        public ItemRevisionFilter InitializeItemFilter()
        {
            ItemRevisionFilter.ItemFilterCondition condition = ItemRevisionFilter.ItemFilterCondition.ALL;
            if (m_filterLifecycleOnly)
            {
                condition = ItemRevisionFilter.ItemFilterCondition.LIFECYCLEONLY;
            }

            ItemRevisionFilter filter = new ItemRevisionFilter(condition, this.BasePage.ItemGateway);
            // The list values are enum hash codes, which for an enum equal its underlying integer,
            // so converting back yields the chosen TimeFrameEnum.
            filter.TimeFrame = (ItemRevisionFilter.TimeFrameEnum)Convert.ToInt32(timeframeListView.SelectedValue);
            // The type is passed as display text, so choosing the all-types entry passes its
            // localized text.
            filter.ItemType = typeListView.SelectedItem.Text;
            filter.LifeCycle = GetLifeCycleFilterSelection();
            
            return filter;
        }
        #endregion
        #region IControlBaseListener Members
        protected void btnGo_Click(object sender, EventArgs e)
        {
            if (this.SetFilterIndex != null)
            {
                // Timeframe and type are saved by index, but lifecycle is saved by option value,
                // matching how InitializeLifecycleFilter restores it with FindByValue. The
                // lifecycle list's length depends on vault settings, so an index could point to a
                // different state.
                this.SetFilterIndex(GridState.ItemFilter.Timeframe, timeframeListView.SelectedIndex);
                this.SetFilterIndex(GridState.ItemFilter.Type, typeListView.SelectedIndex);
                this.SetFilterIndex(GridState.ItemFilter.Lifecycle, Convert.ToInt32(dropDownListFilter.Items[dropDownListFilter.SelectedIndex].Value));
            }
            OnFiltering();
        }
        #endregion

        private void InitializeViewFilter()
        {
            timeframeListView.Items.Clear();

            // add timeframe
            timeframeListView.Items.Add(new ListItem(
                BasePage.GetLocalizedString("IDS_LAST7DAYS_ITEMS_VIEW_NAME"),
                ItemRevisionFilter.TimeFrameEnum.LAST7DAYS.GetHashCode().ToString()));

            timeframeListView.Items.Add(new ListItem(
                BasePage.GetLocalizedString("IDS_LAST2WEEKS_ITEMS_VIEW_NAME"),
                ItemRevisionFilter.TimeFrameEnum.LAST2WEEKS.GetHashCode().ToString()));

            timeframeListView.Items.Add(new ListItem(
                BasePage.GetLocalizedString("IDS_LASTMONTH_ITEMS_VIEW_NAME"),
                ItemRevisionFilter.TimeFrameEnum.LASTMONTH.GetHashCode().ToString()));

            timeframeListView.Items.Add(new ListItem(
                BasePage.GetLocalizedString("IDS_LAST2MONTH_ITEMS_VIEW_NAME"),
                ItemRevisionFilter.TimeFrameEnum.LAST2MONTH.GetHashCode().ToString()));

            timeframeListView.Items.Add(new ListItem(
                BasePage.GetLocalizedString("IDS_LAST3MONTH_ITEMS_VIEW_NAME"),
                ItemRevisionFilter.TimeFrameEnum.LAST3MONTH.GetHashCode().ToString()));

            timeframeListView.Items.Add(new ListItem(
                BasePage.GetLocalizedString("IDS_OLDER_ITEMS_VIEW_NAME"),
                ItemRevisionFilter.TimeFrameEnum.OLDER.GetHashCode().ToString()));

            // add type
            typeListView.Items.Add(BasePage.GetLocalizedString("IDS_ITEMS_FILTER_TYPE_ALL"));
            List<EntityCategory> itemTypes = BasePage.ItemGateway.GetItemTypeDefinitions();
            foreach (EntityCategory entityCategory in itemTypes)
            {
                typeListView.Items.Add(entityCategory.Name);
            }
            // sort the list
            GenericUtil.SortList(typeListView);
            // Saved indices are restored only when GridState supplied the delegate; otherwise both
            // lists start at their first entry.
            if (this.GetFilterIndex != null)
            {
                //primarily Set Filter index to previous index.
                this.timeframeListView.SelectedIndex = this.GetFilterIndex(GridState.ItemFilter.Timeframe);
                this.typeListView.SelectedIndex = this.GetFilterIndex(GridState.ItemFilter.Type);
            }
            else
            {
                this.timeframeListView.SelectedIndex = 0;
                this.typeListView.SelectedIndex = 0;
            }
        }

        private void InitializeLifecycleFilter()
        {
            dropDownListFilter.Items.Clear();

            // Released-and-effective is always the first option, and the rest depend on vault
            // settings. With effective-only on and released-only off, the list holds
            // released-and-effective, in review, WIP, obsolete and all. With both settings off,
            // released follows the first entry, for six options in all.
            dropDownListFilter.Items.Add(new ListItem(
                BasePage.GetLocalizedString("LIFECYCLE_STATE_RELEASED_EFFECTIVE"),
                ItemRevisionFilter.LifeCycleEnum.RELEASED_EFFECTIVE.GetHashCode().ToString()));

            if (BasePage.IsEffectiveOnly == false)
            {
                // State names come from the item gateway, looked up by state id.
                dropDownListFilter.Items.Add(new ListItem(
                ItemUtil.GetLifeCycleStateNameById(this.BasePage.ItemGateway, 2L),
                ItemRevisionFilter.LifeCycleEnum.RELEASED.GetHashCode().ToString()));
            }
            if (BasePage.IsReleasedOnly == false)
            {
                dropDownListFilter.Items.Add(new ListItem(
                ItemUtil.GetLifeCycleStateNameById(this.BasePage.ItemGateway, 1L),
                ItemRevisionFilter.LifeCycleEnum.IN_REVIEW.GetHashCode().ToString()));


                dropDownListFilter.Items.Add(new ListItem(
                ItemUtil.GetLifeCycleStateNameById(this.BasePage.ItemGateway, 0L),
                ItemRevisionFilter.LifeCycleEnum.WIP.GetHashCode().ToString()));

                dropDownListFilter.Items.Add(new ListItem(
                ItemUtil.GetLifeCycleStateNameById(this.BasePage.ItemGateway, 3L),
                ItemRevisionFilter.LifeCycleEnum.OBSOLETE.GetHashCode().ToString()));

                dropDownListFilter.Items.Add(new ListItem(
                BasePage.GetLocalizedString("LIFECYCLE_STATE_ALL"),
                ItemRevisionFilter.LifeCycleEnum.ALL.GetHashCode().ToString()));
            }
                //primarily Set Filter index to previous index.
                if (this.GetFilterIndex != null)
                {
                    // A saved value that is missing from the current list makes FindByValue return
                    // null and IndexOf return -1, which leaves no option selected.
                    this.dropDownListFilter.SelectedIndex
                        = this.dropDownListFilter.Items.IndexOf(this.dropDownListFilter.Items.FindByValue(
                        this.GetFilterIndex(GridState.ItemFilter.Lifecycle).ToString()));
                    return;
                }
            // Without GridState, no lifecycle option is preselected.
            this.dropDownListFilter.SelectedIndex = -1;
        }

        private ItemRevisionFilter.LifeCycleEnum GetLifeCycleFilterSelection()
        {
            // With both settings on, the dropdown is hidden and ignored, and
            // released-and-effective is always used.
            if (this.BasePage.IsReleasedOnly && this.BasePage.IsEffectiveOnly)
            {
                return ItemRevisionFilter.LifeCycleEnum.RELEASED_EFFECTIVE;
            }
            return (ItemRevisionFilter.LifeCycleEnum)Convert.ToInt32(dropDownListFilter.SelectedValue);
        }
    }
}
