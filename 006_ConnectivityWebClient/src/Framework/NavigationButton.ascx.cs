/*
 * Holds the display state of one navigation button for its markup to render: type, cookie key,
 * title, alt text, URL, target and click action. Title is localized when read, but Alt is
 * localized when assigned. Target and Action supply defaults while their stored values are empty.
 * NavigationBar sets the type and URL and uses UniqueIdx as the cookie key.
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
    public class NavigationButton : Connectivity.WebClient.Application.BaseUserControl
    {
        public enum NavigationButtonType
        {
            Active,
            Inactive,
            Header
        }

        protected void Page_Load(object sender, System.EventArgs e)
        {                  
        }

        public NavigationButtonType ButtonType
        {
            get
            {
                return (m_type);
            }
            set
            {
                m_type = value;
            }
        }
        public string UniqueIdx
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }
        public string Title
        {
            get
            {
                // m_title keeps the resource key, and each read looks up the text for the current
                // page.
                return BasePage.GetLocalizedString(m_title);
            }
            set
            {
                m_title = value;
            }
        }
        public string Alt
        {
            get
            {
                return m_alt;
            }
            set
            {
                // The stored value is already localized, so the getter returns it directly.
                m_alt = BasePage.GetLocalizedString(value);
            }
        }
        public string Url
        {
            get
            {
                return m_url;
            }
            set
            {
                m_url = value;
            }
        }
        public string Target
        {
            get
            {
                // An empty target means the current window.
                if (string.Empty == m_target)
                {
                    return ("_self");
                }
                return (m_target);
            }
            set
            {
                m_target = value;
            }
        }
        public string Action
        {
            get
            {
                // Without an explicit action, clicking opens Url in Target. For example, Url
                // "/files.aspx" with no target gives "window.open('/files.aspx','_self')".
                if (string.Empty == m_action)
                {
                    return (_open());
                }
                return (m_action);
            }
            set
            {
                m_action = value;
            }
        }

        private string _open()
        {
            // Both values are JavaScript-encoded so that quotes cannot end the string literals
            // early.
            return (string.Format("window.open('{0}','{1}')", HttpUtility.JavaScriptStringEncode(Url), HttpUtility.JavaScriptStringEncode(Target)));
        }

        /// <summary>
        /// Buttons start inactive until NavigationBar marks one active.
        /// </summary>
        protected NavigationButtonType m_type = NavigationButtonType.Inactive;
        protected string m_id = string.Empty;
        protected string m_title = string.Empty;
        protected string m_alt = string.Empty;
        protected string m_url = string.Empty;
        protected string m_target = string.Empty;
        protected string m_action = string.Empty;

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
