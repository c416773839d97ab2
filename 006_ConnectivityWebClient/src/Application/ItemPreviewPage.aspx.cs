/*
 * Builds the item preview page: it registers four item tabs with the content server, rejects the
 * request when items are hidden or, in released-only mode, when the revision has no match, and
 * sets the title on first load. The iteration id comes from the query string and selects the item
 * revision shown. Any exception on the way stops the remaining steps and is reported through
 * ExplorerMessageBox instead of being rethrown. The content server also decides whether the shared
 * print-preview control is offered, and supplies its form data, through the explicit
 * IPrintPreviewConsumer members. Breadcrumbs for this page use a comparer that separates previews
 * of different items.
 */
using System;
using Connectivity.Services.Item;
using System.Collections.Generic;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    
    /// <summary>
    /// The code-behind of page ItemPreviewPage.aspx
    /// Preview an item, show item detail information
    /// </summary>
    public partial class ItemPreviewPage : BasePage, IPrintPreviewConsumer
    {
        #region member

        /// <summary>
        /// Query-string keys that UrlProvider strips from tab URLs.
        /// </summary>
        private const string cm_viewStyle = "vs";
        private const string cm_refdes = "rd";

        private long m_itemId;
        System.Web.UI.Control m_viewControl;

        /// <summary>
        /// Makes two item-preview crumbs that the default comparer calls equal stay apart unless
        /// their URLs match, so previews of different items keep separate history entries.
        /// </summary>
        protected class ItemBreadCrumbComparer : DefaultBreadCrumbComparer, IComparer<BreadCrumb>
        {
            #region IComparer<BreadCrumb> Member

            public new int Compare(BreadCrumb x, BreadCrumb y)
            {
                int baseResult = base.Compare(x, y);
                if (baseResult == 0)
                {
                    // The URL check applies only when both crumbs are item previews. Any other
                    // pair keeps the base result of 0.
                    if (BreadCrumbLabels.ItemPreview.Id == y.Id && 
                        BreadCrumbLabels.ItemPreview.Id == x.Id)
                    {
                        // The URL comparison ignores case. Differing URLs return 1 whichever crumb
                        // is x.
                        if (String.Compare(x.Url, y.Url, true) == 0)
                        {
                            return 0;
                        }
                        return 1;
                    }
                }
                return baseResult;
            }

            #endregion
        }
        #endregion

        #region Form life time events

        protected void Page_Load(Object sender, EventArgs e)
        {
            try
            {
                // The breadcrumb service is set up before any permission or parameter check, so
                // the trail is initialised even when a check below throws.
                idContentServer.InitBreadCrumbService(BreadCrumbLabels.ItemPreview, new ItemBreadCrumbComparer());

                this.Master.NavigationBar.SetActiveButton(NavigationButtonIds.ItemsButtonId);
                this.Master.NavigationBar.SetVisibleState(NavigationButtonIds.PlotMgrButtonId, false);
                this.Master.QuickSearch.SetActiveSearchField(SearchField.ItemSearch);

                // All four tabs share one delegate, so every tab URL passes through UrlProvider.
                ContentServer.UrlProviderDelegate urlProviderDelegate = new ContentServer.UrlProviderDelegate(UrlProvider);

                idContentServer.AddContent(GetLocalizedString("IDS_ITEMPREVIEW_GENERAL"), "~/Controls/ItemGeneralControl.ascx", true, true, urlProviderDelegate);
                idContentServer.AddContent(GetLocalizedString("IDS_ITEMPREVIEW_BOM"), "~/Controls/ItemBOMControl.ascx", true, false, urlProviderDelegate);
                idContentServer.AddContent(GetLocalizedString("IDS_ITEMPREVIEW_WHEREUSED"), "~/Controls/ItemWhereUsedControl.ascx", true, false, urlProviderDelegate);
                idContentServer.AddContent(GetLocalizedString("IDS_ITEMPREVIEW_ATTACHMENTS"), "~/Controls/ItemAttachmentsControl.ascx", true, false, urlProviderDelegate);

                // These checks run before the query string is read. A logged-in non-administrator
                // coming from login gets a no-permission error. Any other case gets "not
                // supported", and the second constructor argument is passed only when the page was
                // reached from login.
                if (!IsItemsVisible)
                {
                    if (IsReferFromLogin)
                    {
                        if (!SecurityGateway.UserHasAdministratorRole())
                        {
                            throw new ExplorerException((int)SecurityExCode.ErrHasNoPermissionView, true);
                        }
                        else
                        {
                            throw new ExplorerException((int)SecurityExCode.ErrItemViewNoSupport, true);
                        }
                    }
                    else
                    {
                        throw new ExplorerException((int)SecurityExCode.ErrItemViewNoSupport);
                    }
                }

                // Check if the iterationId is specified, if not throw Exception
                //
                string iterationIdString = this.Request.QueryString["iterationId"];
                if (String.IsNullOrEmpty(iterationIdString))
                {
                    throw new ExplorerException((int)ItemExCode.ParameterNotSpecified);
                }
                // A value that is not a valid Int64 makes Int64.Parse throw, and the catch block
                // below reports it.
                long iterationId = Int64.Parse(iterationIdString);

                // Get item by it's item iteration id
                ItemRevision thisItemRevision = ItemGateway.GetItemRevisionByItemIterationId(iterationId);

                // If no relased revision, cannot preview an item
                //
                if (IsReleasedOnly)
                {
                    // In released-only mode the page re-runs a search with exact matches on this
                    // revision's item number and revision. If the filtered search returns nothing,
                    // the revision is not visible in that mode and the page refuses to show it.
                    ItemRevisionFilter itemRevisionFilter = new ItemRevisionFilter(ItemRevisionFilter.ItemFilterCondition.LIFECYCLEONLY, ItemGateway);
                    List<WebSearchCondition> conditions = new List<WebSearchCondition>();
                    WebSearchComparer exactComparer = new WebSearchComparer();
                    exactComparer.Code = SearchConditionType.Exact;
                    conditions.Add(new WebSearchCondition
                    {
                        Property = new WebPropertyDefinition
                        {
                            Id = ItemGateway.ItemNumber,
                            Internal = true,
                            DataType = default(Connectivity.Request.Foundation.Currency.PropertyDefinition.EDataType)
                        },
                        Type = exactComparer,
                        Value = thisItemRevision.ItemNumber
                    });
                    conditions.Add(new WebSearchCondition
                    {
                        Property = new WebPropertyDefinition
                        {
                            Id = ItemGateway.RevNumber,
                            Internal = true,
                            DataType = default(Connectivity.Request.Foundation.Currency.PropertyDefinition.EDataType)
                        },
                        Type = exactComparer,
                        Value = thisItemRevision.Revision
                    });
                    if (itemRevisionFilter.GetItemBySearchConditions(conditions, this.IsEffectiveOnly, this.IsReleasedOnly, null).Count == 0)
                    {
                        throw new ExplorerException((int)SecurityExCode.ErrReleaseRevisionNotExist);
                    }
                }


                // If this is the first time the page is viewed then setup the general 
                // character information
                if (!IsPostBack)
                {
                    // Example title: "<details title> : Bracket (<revision text> B)" for an item
                    // named Bracket at revision B.
                    Page.Title = GetLocalizedString("IDS_ITEM_DETAILS_TITLE") + " : " + thisItemRevision.Name + " (" + GetLocalizedString("IDS_ITEMDETAILS_REVISION_TEXT") + " " + thisItemRevision.Revision + ")";
                    DataBind();
                }
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Removes the "vs" and "rd" parameters from a tab URL and keeps the rest. Only a '?' after
        /// the first character counts; a URL with no '?' or starting with '?' is returned
        /// unchanged.
        /// </summary>
        public string UrlProvider(string url)
        {
            int idx = url.IndexOf('?');
            if (idx > 0)
            {

                QueryString queryString = new QueryString(url.Substring(idx));
                queryString.Remove(cm_viewStyle);
                queryString.Remove(cm_refdes);
                // The path before '?' is joined with whatever QueryString.ToString produces for
                // the remaining parameters.
                return url.Substring(0, idx) + queryString.ToString();
            }
            return url;
        }

        #endregion

        #region Protected/Public Properties

        /// <summary>
        /// The page's breadcrumbs come from the master page, whose provider is its back-to control.
        /// </summary>
        public override IBreadCrumbProvider BreadCrumbProvider
        {
            get
            {
                return this.Master.BreadCrumbProvider;
            }
        }

        bool IPrintPreviewConsumer.Enabled
        {
            get { return ((IPrintPreviewConsumer)idContentServer).Enabled; }
        }
        
        FormData[] IPrintPreviewConsumer.GetFormData()
        {
            return ((IPrintPreviewConsumer)idContentServer).GetFormData();
        }
        #endregion
    }
}
