/*
 * Hosts several tabbed content controls in one page. Callers register providers with AddContent,
 * and each gets an index equal to its position. On load, every provider gets a navigation link.
 * The active provider is chosen from the "cp" query value or else from the provider flagged
 * active. Its user control is loaded into the placeholder and its link is highlighted. The page is
 * then recorded in the breadcrumb service with a URL that the provider's delegate can rewrite. The
 * print preview members report whether the active provider allows preview and pass on its grid
 * page index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Web.Caching;

namespace Connectivity.WebClient.Framework
{
    public class ContentServer : Connectivity.WebClient.Application.BaseUserControl, IPrintPreviewConsumer
    {
        /// <summary>
        /// Receives the page URL with an empty "cp" value and returns the URL to store in the
        /// breadcrumb.
        /// </summary>
        public delegate string UrlProviderDelegate(string url);

        protected const string cm_queryParamName = "cp";

        /// <summary>
        /// Providers must be registered before this runs, or they get no link and cannot be
        /// selected.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // The links must exist before LoadProvider runs, because it finds the active link by
            // ID to highlight it.
            BuildContentNavigation();
            LoadProvider(GetActiveContentProvider());

            UrlProviderDelegate upd = GetActiveContentProvider().UrlProvider;
            // An empty id yields the current URL ending in "cp=", which the provider's delegate
            // can then rewrite.
            string rawUrl = GetNavigateUrl(string.Empty);
            if (null != upd)
            {
                rawUrl = upd(rawUrl);
            }

            // Print views skip the breadcrumb entirely.
            if (false == GenericUtil.IsPrintView())
            {
                IBreadCrumbProvider bcp = BasePage.BreadCrumbProvider;
                // On a first, non-postback visit without a "cp" value, the overload with the extra
                // -1 argument is used; tab switches and postbacks use the other overload.
                if ((null == Request.QueryString[cm_queryParamName]) && (false == IsPostBack))
                {
                    bcp.Activate(m_breadCrumbLabel.Level, m_breadCrumbLabel.Id, BasePage.Title, rawUrl, -1, m_breadCrumbComparer);
                }
                else
                {
                    bcp.Activate(m_breadCrumbLabel.Level, m_breadCrumbLabel.Id, BasePage.Title, rawUrl, m_breadCrumbComparer);
                }
            }
            
            if (false == IsPostBack)
            {
                DataBind();
            }
        }

        /// <summary>
        /// An empty, missing or out-of-range "cp" index falls back to the provider registered as
        /// active. If none was flagged active and the index does not match, the result is null.
        /// </summary>
        private ContentProvider GetActiveContentProvider()
        {
            ContentProvider cp = null;
            if ((null != Request.QueryString[cm_queryParamName]) && 
                (string.Empty != Request.QueryString[cm_queryParamName]))
            {
                cp = m_contentProviders.GetContentProvider(Convert.ToInt32(Request.QueryString[cm_queryParamName]));
            }

            if (null == cp)
            {
                cp = m_contentProviders.GetActiveContentProvider();
            }

            return (cp);
        }
        /// <summary>
        /// Each link's ID is "id" plus the display name, so two providers with the same display
        /// name get the same control ID.
        /// </summary>
        private void BuildContentNavigation()
        {
            foreach (ContentProvider content in m_contentProviders.GetContentProviders())
            {
                Panel p = new Panel();
                idNavCell.Controls.Add(p);

                p.CssClass = "contentpanel";

                HyperLink l = new HyperLink();
                p.Controls.Add(l);
                l.ID = content.Id;
                l.Text = content.DisplayName;
                l.CssClass = "contentlink";
                // The URL is JavaScript-encoded so that quotes in the path cannot break the
                // generated script call.
                l.NavigateUrl = "javascript:OnContentClick('" + HttpUtility.JavaScriptStringEncode(GetNavigateUrl(content)) + "')";
            }
        }
        /// <summary>
        /// Builds the current path and query with the "cp" value replaced or appended. For example,
        /// with "/page.aspx?folderid=5" and cpid "2" the result is
        /// "/page.aspx?folderid=5&amp;cp=2". With "/page.aspx?cp=1" the result is
        /// "/page.aspx?cp=2".
        /// </summary>
        private string GetNavigateUrl(string cpid)
        {
            string urlAndQuery = Request.Url.PathAndQuery;
            string newParam = cm_queryParamName + "=" + cpid;

            string currentParam = Request.QueryString[cm_queryParamName] as string;
            if (null != currentParam)
            {
                // This replaces every occurrence of the exact text "cp=<current>" in the path and
                // query.
                urlAndQuery = urlAndQuery.Replace(cm_queryParamName + "=" + currentParam, newParam);
            }
            else
            {
                // An empty query collection means there is no "?" yet, so the parameter starts
                // one.
                if (string.Empty == Request.QueryString.ToString())
                {
                    urlAndQuery = urlAndQuery + "?" + newParam;
                }
                else
                {
                    urlAndQuery = urlAndQuery + "&" + newParam;
                }
            }
            return (urlAndQuery);
        }
        private string GetNavigateUrl(ContentProvider cp)
        {
            return (GetNavigateUrl(cp.Index.ToString()));
        }

        /// <summary>
        /// A provider with an empty ControlUri loads nothing, and its link keeps the inactive
        /// styling.
        /// </summary>
        private void LoadProvider(ContentProvider cp)
        {
            if (string.Empty != cp.ControlUri)
            {
                UserControl c = LoadControl(cp.ControlUri) as UserControl;

                if (null != c)
                {
                    idContentPlaceHolder.Controls.Add(c);
                }

                HyperLink l = FindControl(cp.Id) as HyperLink;
                l.CssClass = "activecontentlink";
                (l.Parent as Panel).CssClass = "activecontentpanel";

                // The configured colour is prefixed with "#", so the config value is expected
                // without it.
                string color = BasePage.ConfigMgrCommon.GetConfigNodeStringByNodeName("BackgroundColor", ConfigType.WebClient);
                (l.Parent as Panel).Style["background-color"] = "#" + color;
               (l.Parent as Panel).Style["border-right-color"] = "#" + color;
            }
        }
        public void AddContent(string displayName, string controlName, bool printPreview, bool active)
        {
            m_contentProviders.AddContent(displayName, controlName, printPreview, active);
        }
        public void AddContent(string displayName, string controlName, bool printPreview, bool active, UrlProviderDelegate upd)
        {
            m_contentProviders.AddContent(displayName, controlName, printPreview, active, upd);
        }
        /// <summary>
        /// Removes only the "cp=" text and keeps the separator. For example, "/page.aspx?cp=3"
        /// becomes "/page.aspx?cp=", which becomes "/page.aspx?".
        /// </summary>
        public string GetRawUrl()
        {
            return (GetNavigateUrl(string.Empty).Replace(cm_queryParamName + "=", string.Empty));
        }
        
        protected IComparer<BreadCrumb> m_breadCrumbComparer;
        protected BreadCrumbLabels.BreadCrumbLabel m_breadCrumbLabel;
        /// <summary>
        /// A null comparer keeps the previously set comparer, which starts out null.
        /// </summary>
        public void InitBreadCrumbService(BreadCrumbLabels.BreadCrumbLabel bcl, IComparer<BreadCrumb> iComparer)
        {
            m_breadCrumbLabel = bcl;
            if (null != iComparer)
            {
                m_breadCrumbComparer = iComparer;
            }
        }

        protected ContentProviders m_contentProviders = new ContentProviders();
        /// <summary>
        /// Ordered registry of providers, where a provider's Index equals its position in
        /// m_providers.
        /// </summary>
        protected class ContentProviders
        {
            public void AddContent(string displayName, string controlUri, bool printPreview, bool active)
            {
                AddContentInternal(displayName, controlUri, printPreview, active, null);
            }
            public void AddContent(string displayName, string controlUri, bool printPreview, bool active, UrlProviderDelegate upd)
            {
                AddContentInternal(displayName, controlUri, printPreview, active, upd);
            }
            private void AddContentInternal(string displayName, string controlUri, bool printPreview, bool active, UrlProviderDelegate upd)
            {
                // The index is the count before adding, so the first provider is 0, the second is
                // 1, and so on.
                ContentProvider p = new ContentProvider(m_providers.Count, displayName, controlUri, printPreview, active, upd);
                // When several providers are flagged active, the last one added wins.
                if (active)
                {
                    m_activeProvider = p;
                }
                m_providers.Add(p);
            }

            public ContentProvider GetActiveContentProvider()
            {
                return (m_activeProvider);
            }
            public ContentProvider GetContentProvider(int index)
            {
                if ((index < 0) ||
                    (index >= m_providers.Count))
                {
                    return (null);
                }

                return (m_providers[index] as ContentProvider);
            }
            public ContentProvider GetContentProvider(string contentProviderId)
            {
                foreach (ContentProvider cp in m_providers)
                {
                    // Matching is case-insensitive on the generated "id"-prefixed ID.
                    if (0 == string.Compare(cp.Id, contentProviderId, true))
                    {
                        return (cp);
                    }
                }
                return (null);
            }
            public ContentProvider[] GetContentProviders()
            {
                // Returns a new array, so callers cannot change the registry through it.
                return (m_providers.ToArray(typeof(ContentProvider)) as ContentProvider[]);
            }

            protected ArrayList m_providers = new ArrayList();
            protected ContentProvider m_activeProvider;
        }

        protected class ContentProvider
        {
            public ContentProvider(int index, string displayName, string controlUri, bool printPreview, bool active, UrlProviderDelegate upd)
            {
                Index = index;
                // The same value is used as the navigation link's control ID.
                Id = "id" + displayName;
                DisplayName = displayName;
                ControlUri = controlUri;
                PrintPreview = printPreview;
                Active = active;
                UrlProvider = upd;
            }
            public int Index;
            public string Id;
            public string DisplayName;
            public string ControlUri;
            public bool PrintPreview;
            public bool Active;
            public UrlProviderDelegate UrlProvider;
        }

#region IPrintPreviewConsumer Members
        bool IPrintPreviewConsumer.Enabled
        {
            get
            {
                return (GetActiveContentProvider().PrintPreview);
            }
        }
        /// <summary>
        /// Loads a new instance of the active control to read its page index. The single-element
        /// array keeps a null entry when the index is 0 or the control is not a flat grid.
        /// </summary>
        FormData[] IPrintPreviewConsumer.GetFormData()
        {
            int pageIndex = 0;
            FormData[] retVal = new FormData[1];

            UserControl c = LoadControl(GetActiveContentProvider().ControlUri) as UserControl;
            if (c is Connectivity.WebClient.Application.BaseFlatGridControl)
            {
                pageIndex = (c as Connectivity.WebClient.Application.BaseFlatGridControl).PageIndex;
            }

            if (pageIndex > 0)
            {
                retVal[0] = new FormData("CurrentPageIndex", pageIndex.ToString());
            }
            return (retVal);
        }
#endregion

#region Generated
        /// <summary>
        /// ASP.NET assigns these fields from the markup controls that have matching IDs.
        /// </summary>
        protected System.Web.UI.WebControls.TableCell idNavCell;
        protected System.Web.UI.WebControls.PlaceHolder idContentPlaceHolder;
        protected System.Web.UI.WebControls.TableCell idContentCell;
        protected System.Web.UI.WebControls.TableRow idNavRow;
        protected System.Web.UI.WebControls.Table idContentTable;

        protected System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
            }
        }

        protected ASP.global_asax ApplicationInstance
        {
            get
            {
                return ((ASP.global_asax)(this.Context.ApplicationInstance));
            }
        }
#endregion
    }
}
