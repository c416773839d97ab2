/*
 * Provides the values that the quick search markup binds to. The page calls the IQuickSearch
 * members to set which search field is selected and the term to show again. The properties turn
 * that state, the folderid query value and localized labels into text for the markup. SearchType
 * maps the Items field to "items" and any other field to "files". The options for choosing items
 * or files are only shown when both areas are visible.
 */
using System;

using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Connectivity.WebClient.Framework
{
    public class QuickSearchControl : Connectivity.WebClient.Application.BaseUserControl, IQuickSearch
    {

        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        protected bool IsSearchOptionsVisible
        {
            get
            {
                // With only one area visible, no choice is offered.
                return ((BasePage.IsItemsVisible) && (BasePage.IsFilesVisible));
            }
        }
        protected string SearchFolder
        {
            get
            {
                // With no folderid in the query, an empty folder is returned, so the search is not
                // scoped to a folder.
                if (null != Request.QueryString["folderid"])
                {
                    return (Request.QueryString["folderid"]);
                }
                return (string.Empty);
            }
        }
        protected string SearchType
        {
            get
            {
                // Any field other than Items, including the default, searches files.
                if (m_activeSearchField != SearchField.Items)
                {
                    return ("files");
                }
                return ("items");
            }
        }

        /// <summary>
        /// Stays at the enum's default value until SetActiveSearchField is called.
        /// </summary>
        protected SearchField m_activeSearchField;
        protected string m_searchTerm = string.Empty;

        void IQuickSearch.SetActiveSearchField(SearchField field)
        {
            m_activeSearchField = field;
        }

        void IQuickSearch.MaintainSearchTerm(string term)
        {
            // The term is only kept for display in the search box and is not checked here.
            m_searchTerm = term;
        }

        protected bool IsActiveSearchField(SearchField field)
        {
            return (field == m_activeSearchField);
        }

        protected string SearchTerm
        {
            get
            {
                return (m_searchTerm);
            }
        }

        protected string AdvancedSearchText
        {
            get
            {
                return (BasePage.GetLocalizedString("IDS_ITEMSEARCH_ADVFIND_TEXT"));
            }
        }

        protected string ItemsOptionText
        {
            get
            {
                return (BasePage.GetLocalizedString("IDS_NAVIGATION_ITEMS"));
            }
        }

        protected string FilesOptionText
        {
            get
            {
                return (BasePage.GetLocalizedString("IDS_NAVIGATION_FILES"));
            }
        }

#region Generated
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
