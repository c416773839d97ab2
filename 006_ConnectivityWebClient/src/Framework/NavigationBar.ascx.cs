/*
 * Runs the top navigation buttons and remembers each button's last URL in a cookie. When a page
 * marks a button active, that URL is stored. Later, an inactive button is sent back to its last
 * location instead of its default. Activation through INavigationBar can happen any time before
 * prerender. On prerender, inactive Files and Items buttons take their cached URLs. The
 * configuration button is hidden from non-administrators.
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
    public class NavigationBar : Connectivity.WebClient.Application.BaseUserControl, INavigationBar
    {
        protected void Page_Load(object sender, System.EventArgs e)
        {
            // Subscribing to the page's PreRender lets buttons activated during the load phase be
            // seen as active and skipped.
            BasePage.PreRender += new System.EventHandler(OnPreRender);
            if (false == BasePage.IsUserAdministrator)
            {
                idConfigBtn.Visible = false;
            }
        }

        private void OnPreRender(object sender, System.EventArgs e)
        {
            SetButtonUrl(idFilesBtn);
            SetButtonUrl(idItemsBtn);
        }

        protected void SetButtonUrl(NavigationButton button)
        {
            // Active buttons keep the URL set in SetActiveButton, and an empty or missing cookie
            // leaves the default URL in place.
            if (button.ButtonType == NavigationButton.NavigationButtonType.Inactive)
            {
                // The cookie key here is the button's UniqueIdx, while SetCachedUrl uses the enum
                // name, so the two must match for a cached URL to be found.
                string url = GetCachedUrl(button.UniqueIdx);
                if ((url != null) &&
                    (string.Empty != url))
                {
                    button.Url = url;
                }
            }
        }
        protected string GetCachedUrl(string buttonId)
        {
            return (m_genericUtil.GetCookie(buttonId, string.Empty));
        }
        protected void SetCachedUrl(NavigationButtonId buttonId, string url)
        {
            m_genericUtil.SetCookie(buttonId.ToString(), url);
        }

        private GenericUtil m_genericUtil = new GenericUtil();
#region INavigationBar Members

        void INavigationBar.SetActiveButton(NavigationButtonId buttonId, string activeUrl)
        {
            // Buttons are found by the enum member's name, so each NavigationButtonId name must
            // equal a button's control ID.
            NavigationButton button = FindControl(buttonId.ToString()) as NavigationButton;
            if (null != button)
            {
                button.ButtonType = NavigationButton.NavigationButtonType.Active;

                // With no URL given, the cached URL is reused. Storing it again rewrites the
                // cookie each time the button is activated.
                if ((null == activeUrl) || (string.Empty == activeUrl))
                {
                    activeUrl = GetCachedUrl(buttonId.ToString());
                }

                // If neither a URL nor a cookie value exists, the button's current URL and the
                // cookie are left unchanged.
                if (string.Empty != activeUrl)
                {
                    button.Url = activeUrl;
                    SetCachedUrl(buttonId, activeUrl);
                }
            }
        }

        void INavigationBar.SetActiveButton(NavigationButtonId buttonId)
        {
            ((INavigationBar)this).SetActiveButton(buttonId, string.Empty);
        }

        void INavigationBar.SetVisibleState(NavigationButtonId buttonId, bool visible)
        {
            NavigationButton button = FindControl(buttonId.ToString()) as NavigationButton;
            if (null != button)
            {
                button.Visible = visible;
            }
        }

        string INavigationBar.GetButtonUrl(NavigationButtonId buttonId)
        {
            NavigationButton button = FindControl(buttonId.ToString()) as NavigationButton;
            return (button.Url);
        }

        #endregion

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

        protected NavigationButton idItemsBtn;
        protected NavigationButton idFilesBtn;
        protected NavigationButton idPlotMgrBtn;
        protected NavigationButton idConfigBtn;
    }
}
