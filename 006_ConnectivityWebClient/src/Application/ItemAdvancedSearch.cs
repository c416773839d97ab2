/*
 * Builds item revision searches from a filter selection, runs them through the ItemGateway, and
 * supplies the localized comparison operators used in search forms. ItemRevisionFilter is
 * configured through its write-only LifeCycle, ItemType and TimeFrame setters.
 * GetItemBySearchConditions then combines time-frame, category and lifecycle conditions with
 * either quick-search text or advanced conditions, adds an optional sort read from a cookie, and
 * runs the query. WebSearchComparer pairs a display label with a SearchConditionType, and
 * SearchComparerList holds a fixed set of these pairs with a lookup by type.
 */
using System;
using System.Web;
using System.Text;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Connectivity.WebServices;

using Connectivity.Request;
using Connectivity.Request.Foundation;
using Connectivity.Request.Foundation.Currency;

using Connectivity.Services.Item;
using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;
using Connectivity.Shared.Logging;
using static Connectivity.WebClient.Application.ResourceUtil;

namespace Connectivity.WebClient.Application
{
    #region ItemRevisionFilter

    /// <summary>
    /// Work with comboBoxItemFilter
    /// 	Describes the search condition groups based on a list of item revisions.
    /// </summary>
    public class ItemRevisionFilter
    {
        #region ItemFilterCondition

        /// <summary>
        /// ALL applies the time-frame, category and lifecycle conditions; LIFECYCLEONLY applies
        /// only the lifecycle condition.
        /// </summary>
        public enum ItemFilterCondition
        {
            ALL            = 0,
            LIFECYCLEONLY  = 1,
        }

        #endregion ItemFilterCondition

        #region LifeCycleEnum

        /// <summary>
        /// Maps with LiftCycle from earlier version
        /// </summary>
        public enum LifeCycleEnum
        {
            /// <summary>
            /// The negative members are choices handled in AddLifeCycleSearchCondition rather than
            /// single states. RELEASED_EFFECTIVE adds released plus effectivity conditions; ALL
            /// adds no lifecycle condition unless effective-only is requested.
            /// </summary>
            RELEASED_EFFECTIVE = -1,
            ALL         = -2,
            RELEASED    = 2,
            WIP         = 0,
            IN_REVIEW   = 1,
            OBSOLETE    = 3,
        }

        #endregion LifeCycleEnum

        #region TimeFrameEnum

        /// <summary>
        /// Each member's value is the day count used by AddTimeFrameSearchConditions; OLDER, at 91,
        /// switches to a before-date condition.
        /// </summary>
        public enum TimeFrameEnum
        {
            LAST7DAYS      = 7,
            LAST2WEEKS     = 14,
            LASTMONTH      = 30,
            LAST2MONTH     = 60,
            LAST3MONTH     = 90,
            OLDER          = 91,
        }

        #endregion TimeFrameEnum

        #region Member Variables

        ItemGateway m_itemGateway;
        /// <summary>
        /// With these defaults, an unconfigured filter searches all lifecycle states within the
        /// last 7 days.
        /// </summary>
        private LifeCycleEnum m_lifeCycle = LifeCycleEnum.ALL;
        private string m_itemType = string.Empty;
        private TimeFrameEnum m_timeFrame = TimeFrameEnum.LAST7DAYS;
        private ItemFilterCondition m_itemFilterCondition;

        #endregion

        #region ItemRevisionFilter
        #region ctor

        public ItemRevisionFilter(ItemFilterCondition itemFilterType, ItemGateway itemGateway)
        {
            m_itemFilterCondition = itemFilterType;
            m_itemGateway = itemGateway;
        }

        #endregion

        #region Attributes

        /// <summary>
        /// Write-only setters: the filter is configured before GetItemBySearchConditions runs, and
        /// the values are not read back from outside.
        /// </summary>
        public LifeCycleEnum LifeCycle
        {
            set
            {
                m_lifeCycle = value;
            }
        }

        public string ItemType
        {
            set
            {
                m_itemType = value;
            }
        }

        public TimeFrameEnum TimeFrame
        {
            set
            {
                m_timeFrame = value;
            }
        }

        #endregion

        #region Public Methods

        public List<ItemRevision> GetItemBySearchConditions(List<WebSearchCondition> advancedSearchConditions, bool isEffectiveOnly, bool isReleasedOnly, string searchText)
        {
            // Starts true and is cleared by the lifecycle step for released, released-effective
            // and all. Only in-review, obsolete and work-in-progress therefore search latest
            // revisions only.
            bool bLatestOnly = true;
            // Loaded up front because the sort cookie's property id is resolved against these
            // definitions.
            PropertyDefinitionList allProperties = m_itemGateway.GetAllItemPropertyDefinitions();
            List<Services.Item.SearchCondition> searchConditions = GenerateSearchConditions(ref bLatestOnly, isEffectiveOnly, isReleasedOnly);
            //Quick Search
            string cookiePropertyID = "PSE#ItemSearch#Sort";
            // A non-null searchText, even an empty one, selects quick search, and the advanced
            // conditions are then ignored.
            if (searchText != null)
            {
                searchConditions.Add(ItemUtil.CreateQuickSearchCondition(searchText));
            }
            else
            {
                if (advancedSearchConditions != null)
                {
                    foreach (WebSearchCondition webSearchCondition in advancedSearchConditions)
                    {
                        // Each advanced condition can expand into several service conditions,
                        // hence AddRange.
                        searchConditions.AddRange(webSearchCondition.ConvertToServiceItemState());
                    }
                    cookiePropertyID = "PSE#ItemSearch#Sort";
                }
                else
                {
                    // Plain browsing, with neither quick text nor advanced conditions, reads its
                    // sort from a separate cookie.
                    cookiePropertyID = "PSE#Items#Sort";
                }
            }


            List<PropertySortDefinition> sortDefList = new List<PropertySortDefinition>();

            Framework.GenericUtil util = new Framework.GenericUtil();
            string userCookie = util.GetCookie(cookiePropertyID, string.Empty);
            if (userCookie != null && string.Empty != userCookie)
            {
                // The cookie holds a property id and a direction separated by a pipe. For example,
                // 12|Ascending sorts by property 12 ascending, and any other direction text
                // (compared case-insensitively) sorts descending.
                int index = userCookie.IndexOf("|");
                // index > 0 needs at least one character before the pipe; a cookie with no pipe or
                // a leading pipe adds no sort.
                if (index > 0)
                {
                    bool isIncreasing = string.Compare(userCookie.Substring(index + 1), "Ascending", true) == 0 ? true : false;
                    // Non-numeric text before the pipe makes long.Parse throw.
                    long propId = long.Parse(userCookie.Substring(0, index));
                    WebPropertyDefinition webSortDef=null;
                    allProperties.TryGetValue(propId, out webSortDef);
                    // An id not found among the item property definitions is skipped, leaving the
                    // sort list empty.
                    if (webSortDef != null)
                    {
                        PropertyDefinition propDef = new PropertyDefinition(webSortDef.Id, null,
                            webSortDef.Name, webSortDef.DisplayName, webSortDef.DataType);
                        PropertySortDefinition propertySortDef = new PropertySortDefinition(propDef, isIncreasing);
                        sortDefList.Add(propertySortDef);
                    }
                }
            }

            return m_itemGateway.GetItemRevisionsByPropertySearchConditions(searchConditions, bLatestOnly,sortDefList);
        }

        #endregion
        #region Util Methods

        // Calculate the item based on the following 2
        //   1) lifecycle of the object
        //   2) the filter on the left selection using Cateogry

        private List<Services.Item.SearchCondition> GenerateSearchConditions(ref bool bLatestOnly, bool isEffectiveOnly, bool isReleasedOnly)
        {
            List<Services.Item.SearchCondition> searchConditions = new List<Services.Item.SearchCondition>();
            Services.Item.SearchCondition itemSearchCondition = new Services.Item.SearchCondition();

            // Time-frame and category conditions apply only in ALL mode; the lifecycle step runs
            // in both modes.
            if (ItemFilterCondition.ALL == m_itemFilterCondition)
            {
                AddTimeFrameSearchConditions(ref searchConditions);
                AddItemTypeSearchConditions(ref searchConditions);
            }
            AddLifeCycleSearchCondition(ref searchConditions, ref bLatestOnly, isEffectiveOnly, isReleasedOnly);
            return searchConditions;
        }

        private void AddTimeFrameSearchConditions(ref List<Services.Item.SearchCondition> searchConditions)
        {
            WebSearchCondition webSearchCondition = new WebSearchCondition();
            WebPropertyDefinition lastUpdatePropertyDefinition = new WebPropertyDefinition();
            lastUpdatePropertyDefinition.Id = ItemGateway.LastModifiedDate;
            lastUpdatePropertyDefinition.Internal = false;
            lastUpdatePropertyDefinition.DataType = PropertyDefinition.EDataType.Date;
            webSearchCondition.Property = lastUpdatePropertyDefinition;
            // GetHashCode on an int-based enum returns its underlying value, so OLDER yields 91.
            // The cutoff is the current time minus 91 days, written with DateTime.ToString, and
            // matched as on-or-before.
            if (m_timeFrame == TimeFrameEnum.OLDER)
            {
                webSearchCondition.Value = DateTime.Now.Subtract(new TimeSpan(m_timeFrame.GetHashCode(), 0, 0, 0)).ToString();
                webSearchCondition.Type.Code = SearchConditionType.PSC_IsBeforeDate;
            }
            else
            {
                // Other time frames send the day count as text with a within-N-days condition,
                // e.g. LAST2WEEKS sends 14.
                webSearchCondition.Value = m_timeFrame.GetHashCode().ToString();
                webSearchCondition.Type.Code = SearchConditionType.PSC_IsWithinNDays;
            }

            // Converted to service conditions the same way user-entered advanced conditions are.
            List<Services.Item.SearchCondition> timeSearchCondition = webSearchCondition.ConvertToServiceItemState();
            searchConditions.AddRange(timeSearchCondition);
        }

        private void AddItemTypeSearchConditions(ref List<Services.Item.SearchCondition> searchConditions)
        {
            // Any ItemType other than the localized all-types label, including the default empty
            // string, adds a category condition.
            if (m_itemType != ResourceUtility.GetString("IDS_ITEMS_FILTER_TYPE_ALL"))
            {
                searchConditions.Add(this.CreateItemTypeSearchCondition(m_itemType));
            }
        }

        private void AddLifeCycleSearchCondition(ref List<Services.Item.SearchCondition> searchConditions, ref bool bLatestOnly, bool isEffectiveOnly, bool isReleasedOnly)
        {
            switch (m_lifeCycle)
            {
                // Released-effective needs the released state plus both effectivity conditions,
                // and searches all revisions rather than latest only.
                case LifeCycleEnum.RELEASED_EFFECTIVE:

                    searchConditions.Add(ItemUtil.CreateLifeCycleSearchCondition(m_itemGateway, (long)LifeCycleState.LFS_RELEASED));
                    searchConditions.AddRange(CreateEffectivitySearchCondition());
                    bLatestOnly = false;
                    break;

                case LifeCycleEnum.RELEASED:
                    searchConditions.Add(ItemUtil.CreateLifeCycleSearchCondition(m_itemGateway, (long)LifeCycleState.LFS_RELEASED));
                    bLatestOnly = false;
                    break;

                case LifeCycleEnum.IN_REVIEW:
                    searchConditions.Add(ItemUtil.CreateLifeCycleSearchCondition(m_itemGateway, (long)LifeCycleState.LFS_IN_REVIEW));
                    break;

                case LifeCycleEnum.OBSOLETE:
                    searchConditions.Add(ItemUtil.CreateLifeCycleSearchCondition(m_itemGateway, (long)LifeCycleState.LFS_OBSOLETE));
                    break;

                case LifeCycleEnum.WIP:
                    searchConditions.Add(ItemUtil.CreateLifeCycleSearchCondition(m_itemGateway, (long)LifeCycleState.LFS_WORK_IN_PROGRESS));
                    break;

                // ALL adds lifecycle conditions only when isEffectiveOnly is set; isEffectiveOnly
                // has no effect for the other choices.
                case LifeCycleEnum.ALL:
                    if (isEffectiveOnly)
                    {
                        searchConditions.Add(ItemUtil.CreateLifeCycleSearchCondition(m_itemGateway, (long)LifeCycleState.LFS_RELEASED));
                        searchConditions.AddRange(CreateEffectivitySearchCondition());
                    }
                    bLatestOnly = false;
                    break;
            }

            // Added on top of whatever the switch added, so the released condition can appear
            // twice.
            if (isReleasedOnly)
            {
                searchConditions.Add(ItemUtil.CreateLifeCycleSearchCondition(m_itemGateway, (long)LifeCycleState.LFS_RELEASED));
            }
        }

        private List<Services.Item.SearchCondition> CreateEffectivitySearchCondition()
        {
            List<Services.Item.SearchCondition> searchConditions = new List<Services.Item.SearchCondition>();

            Services.Item.SearchCondition effStartSearchCondition = new Services.Item.SearchCondition();
            effStartSearchCondition.PropertyDefinitionID = ItemGateway.ItemEffectivityStart;
            effStartSearchCondition.SearchOperator = (long)Services.Item.SearchCondition.DatabaseOperator.OP_LE;
            // Effectivity start must be on or before the current time, given in the server's date
            // format.
            effStartSearchCondition.SearchText = GenericUtil.ConvertToServerDate(DateTime.Now);
            effStartSearchCondition.PropSearchType = Services.Item.SearchCondition.PropertySearchType.SingleProperty;
            searchConditions.Add(effStartSearchCondition);

            Services.Item.SearchCondition effSearchCondition = new Services.Item.SearchCondition();
            effSearchCondition.PropertyDefinitionID = ItemGateway.ItemEffectivity;
            effSearchCondition.SearchOperator = (long)Services.Item.SearchCondition.DatabaseOperator.OP_IS;
            // The effectivity value is matched against a localized resource string.
            effSearchCondition.SearchText = ResourceUtility.GetString("IDS_EFFECTIVITY_EFFECTIVE");
            effSearchCondition.PropSearchType = Services.Item.SearchCondition.PropertySearchType.SingleProperty;
            searchConditions.Add(effSearchCondition);

            return searchConditions;
        }

        private Services.Item.SearchCondition CreateItemTypeSearchCondition(string itemType)
        {
            Services.Item.SearchCondition itemTypeSearchCondition = new Services.Item.SearchCondition();
            // Category is matched with an IS comparison against the given text.
            itemTypeSearchCondition.PropertyDefinitionID = ItemGateway.CategoryName;
            itemTypeSearchCondition.SearchOperator = (Int64)(Services.Item.SearchCondition.DatabaseOperator.OP_IS);
            itemTypeSearchCondition.SearchText = itemType;
            return itemTypeSearchCondition;
        }

        #endregion

        #endregion
    }

    #endregion ItemRevisionFilter

    #region WebSearchCondition

    /// <summary>
    /// WebSearchComparer lets us add a custom name to the search condition type.
    /// </summary>
    [Serializable]
    public class WebSearchComparer
    {
        #region fields

        /// <summary>
        /// ToString returns this label, so list controls bound to these objects display it.
        /// </summary>
        private string m_uiName;   // The ui translated name
        private SearchConditionType m_code;     // The search condition type

        #endregion

        #region constructor
        public WebSearchComparer(string uiName, SearchConditionType code)
        {
            m_uiName = uiName;
            m_code = code; // The search condition type
        }

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create instances before setting the
        /// attribute-mapped properties.
        /// </summary>
        public WebSearchComparer()
        {
        }
        #endregion

        #region attributes

        /// <summary>
        /// Both properties serialize as XML attributes named UserInterfaceName and Code.
        /// </summary>
        [XmlAttribute("UserInterfaceName")]
        public string UserInterfaceName
        {
            get { return m_uiName; }
            set { m_uiName = value; }
        }

        [XmlAttribute("Code")]
        public SearchConditionType Code
        {
            get { return m_code; }
            set { m_code = value; }
        }

        #endregion

        #region overrides

        public override string ToString()
        {
            return m_uiName;
        }

        #endregion

    }

    /// <summary>
    /// This is a list of WebSearchComparer classes.
    /// </summary>
    [Serializable]
    public class SearchComparerList : ArrayList
    {
        #region constructor

        /// <summary>
        /// Entries are grouped by data type, and several codes share one label. For example,
        /// PSC_IsExactly and PSC_Equal both show the is-exactly text, and the less-than text covers
        /// both PSC_IsLessThan and PSC_IsStrictlyLessThan.
        /// </summary>
        public SearchComparerList()
        {
            // string
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionContainsEntry"), SearchConditionType.PSC_IsLike));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionDoesNotContainEntry"), SearchConditionType.PSC_IsNotLike));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionIsExactlyEntry"), SearchConditionType.PSC_IsExactly));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionIsExactlyEntry"), SearchConditionType.PSC_Equal));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionIsEmptyEntry"), SearchConditionType.PSC_IsEmpty));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionIsNotEmptyEntry"), SearchConditionType.PSC_IsNotEmpty));

            // long
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionLessThanOrEqualEntry"), SearchConditionType.PSC_IsLessThanOrEqual));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionLessThanEntry"), SearchConditionType.PSC_IsLessThan));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionLessThanEntry"), SearchConditionType.PSC_IsStrictlyLessThan));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionGreaterThanOrEqualEntry"), SearchConditionType.PSC_IsGreaterThanOrEqual));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionGreaterThanEntry"), SearchConditionType.PSC_IsGreaterThan));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionGreaterThanEntry"), SearchConditionType.PSC_IsStrictlyGreaterThan));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionNotEqualEntry"), SearchConditionType.PSC_IsNotEqual));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionNotEqualEntry"), SearchConditionType.PSC_IsNotStrictlyEqual));

            // bool
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionIsTrueEntry"), SearchConditionType.PSC_IsTrue));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionIsFalseEntry"), SearchConditionType.PSC_IsFalse));


            // date
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionIsExactlyEntry"), SearchConditionType.PSC_IsExactlyDate));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionBeforeEntry"), SearchConditionType.PSC_IsStrictlyBeforeDate));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionOnOrBeforeEntry"), SearchConditionType.PSC_IsBeforeDate));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionAfterEntry"), SearchConditionType.PSC_IsStrictlyAfterDate));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionOnOrAfterEntry"), SearchConditionType.PSC_IsAfterDate));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionYesterdayEntry"), SearchConditionType.PSC_IsYesterday));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionTodayEntry"), SearchConditionType.PSC_IsToday));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionTomorrowEntry"), SearchConditionType.PSC_IsTomorrow));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionLastNDaysEntry"), SearchConditionType.PSC_IsWithinNDays));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionNextNDaysEntry"), SearchConditionType.PSC_IsInTheNextNDays));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionLastWeekEntry"), SearchConditionType.PSC_IsWithinLastWeek));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionThisWeekEntry"), SearchConditionType.PSC_IsThisWeek));
            Add(new WebSearchComparer(ResourceUtility.GetString("searchConditionNextWeekEntry"), SearchConditionType.PSC_IsNextWeek));
        }

        #endregion

        #region methods

        /// <summary>
        /// Linear scan that stops at the first entry whose Code equals type; returns null when
        /// nothing matches.
        /// </summary>
        public WebSearchComparer Find(SearchConditionType type)
        {
            WebSearchComparer c = null;

            for (int i = 0; i < Count && c == null; i++)
            {
                WebSearchComparer w = this[i] as WebSearchComparer;

                if (w.Code == type)
                    c = w;
            }

            return c;
        }

        #endregion

    }

    #endregion WebSearchCondition

}
