/*
 * Renders the back link for the current page. A page activates its breadcrumb through one of the
 * Activate overloads during the request. At PreRender the control looks up the crumb before it and
 * binds that crumb's title and a history count for the link. The breadcrumb list is loaded once
 * per request and cached for every member except the click handler.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Connectivity.WebClient.Application;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Framework
{
    public partial class BackToCtrl : BaseUserControl, IBreadCrumbProvider
    {
        #region Local Variables

        /// <summary>
        /// Names the history cookie; no code here reads it.
        /// </summary>
        protected const string m_cookieName = "PSExplorer#History";

        protected string m_title = string.Empty;
        protected Guid m_id = System.Guid.Empty;
        /// <summary>
        /// The count bound to the link by the History property.
        /// </summary>
        protected int m_history;

        protected string m_activeBreadCrumbUrl = string.Empty;
        protected BreadCrumbs m_breadCrumbs;
        protected BreadCrumb m_activeBreadCrumb;
        #endregion

        #region Non-Public Events

        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Work is deferred to PreRender so the page's Activate call, made during its own load,
            // has set the active crumb first.
            PreRender += new EventHandler(OnPreRender);
        }

        protected void OnPreRender(object sender, System.EventArgs e)
        {
            // Nothing is bound when no crumb was activated or the active crumb is first in the
            // list, so the link keeps its defaults.
            if(m_activeBreadCrumb != null)
            {
                BreadCrumb prevBreadCrumb = GetBreadCrumbs().GetPrevious(m_activeBreadCrumb);
                if (prevBreadCrumb != null)
                {
                    // On a postback, or when the stored URL differs from the one passed to
                    // Activate, the active crumb takes one more step back and records the new URL.
                    // Example: HistoryToPrevious -1 becomes -2. Otherwise the previous crumb's own
                    // count is used.
                    if (IsPostBack || m_activeBreadCrumb.Url != m_activeBreadCrumbUrl)
                    {
                        m_activeBreadCrumb.HistoryToPrevious--;
                        m_activeBreadCrumb.Url = m_activeBreadCrumbUrl;
                        m_history = m_activeBreadCrumb.HistoryToPrevious;
                    }
                    else
                    {
                        m_history = prevBreadCrumb.HistoryToPrevious;
                    }

                    m_title = prevBreadCrumb.Title;
                    m_id = m_activeBreadCrumb._id;
                    DataBind();
                }
            }
        }

        #endregion

        #region Protected Methods

        protected string Title
        {
            // The localized text is a format string, and the previous crumb's title is substituted
            // into it.
            get { return string.Format(BasePage.GetLocalizedString("IDS_GOBACK"), m_title); }
        }

        protected int History
        {
            get { return m_history; }
        }

        protected Guid Id
        {
            get { return m_id; }
        }

        protected string TitleAlt
        {
            get { return BasePage.GetLocalizedString("IDS_GOBACKLINK_TT"); }
        }

        /// <summary>
        /// Lazily loads the list and reuses it for the rest of the request.
        /// </summary>
        protected BreadCrumbs GetBreadCrumbs()
        {
            if (m_breadCrumbs == null)
            {
                m_breadCrumbs = BreadCrumbs.Load();
            }
            return m_breadCrumbs;
        }

        protected void OnBackToClick(object sender, System.EventArgs e)
        {
            BreadCrumbs breadCrumbs = BreadCrumbs.Load();
            // Copies the active crumb's id by formatting and reparsing it. This throws if no crumb
            // was activated.
            Guid id = new Guid(m_activeBreadCrumb._id.ToString());
            breadCrumbs.Pop(id);
        }

        #endregion
     
        #region IBreadCrumbProvider Members

        void IBreadCrumbProvider.Activate(int level, string id, string title)
        {
            // This overload leaves m_activeBreadCrumbUrl empty, so PreRender compares the crumb's
            // URL with "".
            m_activeBreadCrumb = GetBreadCrumbs().Acquire(level, id, title, "");
        }

        void IBreadCrumbProvider.Activate(int level, string id, string title, int seedValue)
        {
            m_activeBreadCrumb = GetBreadCrumbs().Acquire(level, id, title, "", seedValue);
            m_activeBreadCrumbUrl = "";
        }

        void IBreadCrumbProvider.Activate(int level, string id, string title, string url)
        {
            m_activeBreadCrumb = GetBreadCrumbs().Acquire(level, id, title, url);
            m_activeBreadCrumbUrl = url;
        }

        void IBreadCrumbProvider.Activate(int level, string id, string title, string url, int seedValue)
        {
            m_activeBreadCrumb = GetBreadCrumbs().Acquire(level, id, title, url, seedValue);
            m_activeBreadCrumbUrl = url;
        }

        void IBreadCrumbProvider.Activate(int level, string id, string title, string url, IComparer<BreadCrumb> iComparer)
        {
            m_activeBreadCrumb = GetBreadCrumbs().Acquire(level, id, title, url, iComparer);
            m_activeBreadCrumbUrl = url;
        }

        void IBreadCrumbProvider.Activate(int level, string id, string title, string url, int seedValue, IComparer<BreadCrumb> iComparer)
        {
            m_activeBreadCrumb = GetBreadCrumbs().Acquire(level, id, title, url, seedValue, iComparer);
            m_activeBreadCrumbUrl = url;
        }

        /// <summary>
        /// An unknown id is ignored. Otherwise delta is added to that crumb's history count.
        /// </summary>
        void IBreadCrumbProvider.Modify(string id, int delta)
        {
            BreadCrumb breadCrumb = GetBreadCrumbs().Get(id);
            if (breadCrumb != null)
            {
                breadCrumb.HistoryToPrevious += delta;
            }
        }
        void IBreadCrumbProvider.Clear()
        {
            GetBreadCrumbs().Clear();
        }
        #endregion
    }
}
