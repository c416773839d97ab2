/*
 * Base ASP.NET page that, once page initialization completes, picks a culture from the browser's
 * language header, loads a Vault connection from the stored logon info, and builds the file, item
 * and security gateways over that connection. Derived pages read those gateways and a set of
 * boolean flags. Each flag mixes answers from the security gateway with per-vault configuration
 * values and is computed only once per page instance. Members that depend on the connection or
 * gateways should be read only after InitComplete has fired.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Principal;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Common.Vault;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    public class BasePage : System.Web.UI.Page, IPrintPreviewConsumer
    {
        #region GlobalMemberDeclare

        /// <summary>
        /// Static, so one instance serves every page and request; the culture is passed on each
        /// lookup rather than stored here.
        /// </summary>
        private static Connectivity.WebClient.Framework.ResourceUtil m_resourceUtil = new Connectivity.WebClient.Framework.ResourceUtil("Resource");
        private Connectivity.WebClient.Framework.GenericUtil m_genericUtil = new Connectivity.WebClient.Framework.GenericUtil();
        private FileGateway m_fileGateway;
        private ItemGateway m_itemGateway;
        private SecurityGateway m_securityGateway;
        private PSSecurityContext m_psSecurityContext;
        private Connection m_vdfConn;
        private ConfigMgr m_configMgrCommon;
        private ConfigMgr m_configMgrPerVault;
        private CultureInfo m_culture;
        /// <summary>
        /// Memo for the flag properties below, keyed by the static name strings; each property adds
        /// its key on first read and returns the stored value afterwards.
        /// </summary>
        private Dictionary<string, bool> m_boolCache = new Dictionary<string, bool>();
        private static string IS_ADMIN = "IsAdmin";
        private static string IS_PS = "IsProductStream";
        private static string HAS_ITEM_PERMISSION = "HasItemPermission";
        private static string FILES_ACTIVE = "IsFilesActive";
        private static string ITEMS_ACTIVE = "IsItemsActive";
        private static string EFFECTIVE_ONLY = "IsEffectiveOnly";
        private static string RELEASED_ONLY = "IsReleasedOnly";
        private static string RELEASEDFILE_ONLY = "IsReleasedFileOnly";
        #endregion
        public BasePage()
        {
            // Hooked in the constructor so the setup runs after all controls are initialized and
            // before the page's Load stage.
            this.InitComplete += new EventHandler(BasePage_InitComplete);
        }
        #region Methods
        void BasePage_InitComplete(object sender, EventArgs e)
        {
            string browserLocaleString = Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"];
            //Get the correct locale information from browser every time BasePage is initialized.
            m_culture = LocaleUtil.GetCultureInfo(browserLocaleString);

            // A new page instance starts with a null connection, so the logon info is loaded on
            // each new instance; the check only skips reloading if the handler runs again.
            if (m_vdfConn == null)
            {
                m_psSecurityContext = new PSSecurityContext();
                m_psSecurityContext.LoadLogonInfo();
                m_vdfConn = m_psSecurityContext.LoadVdfConnection();
            }
            // The security gateway is built only when a connection was loaded, and the permission
            // flags below call it, so they need that connection.
            if (m_securityGateway == null && m_vdfConn != null)
            {
                m_securityGateway = new SecurityGateway(m_vdfConn);
            }
            // Unlike the security gateway, the file and item gateways are created even when the
            // connection is null.
            if (m_fileGateway == null)
            {
                m_fileGateway = new FileGateway(m_vdfConn);
            }
            if (m_itemGateway == null)
            {
                m_itemGateway = new ItemGateway(m_vdfConn);
            }
        }
        //Get the localized string related to the given resource name in the given culture.
        public string GetLocalizedString(string resourceName)
        {
            // Uses the culture resolved in BasePage_InitComplete; before that event m_culture is
            // still null.
            return m_resourceUtil.GetString(resourceName, m_culture);
        }
        public bool UserHasItemPermission
        {
            get
            {
                if (!m_boolCache.ContainsKey(HAS_ITEM_PERMISSION))
                {
                    // The first read asks the server, and later reads on the same page instance
                    // return the stored answer.
                    m_boolCache.Add(HAS_ITEM_PERMISSION, m_securityGateway.UserHasItemPermission());
                }
                return m_boolCache[HAS_ITEM_PERMISSION];
            }
        }
        public bool IsProductstreamServer
        {
            get
            {
                if (!m_boolCache.ContainsKey(IS_PS))
                {
                    m_boolCache.Add(IS_PS, m_securityGateway.IsVaultProServer());
                }
                return m_boolCache[IS_PS];
            }
        }
        public bool IsUserAdministrator
        {
            get
            {
                if (!m_boolCache.ContainsKey(IS_ADMIN))
                {
                    m_boolCache.Add(IS_ADMIN, m_securityGateway.UserHasAdministratorRole());
                }
                return m_boolCache[IS_ADMIN];
            }
        }
        public FileGateway FileGateway
        {
            get { return m_fileGateway; }
        }
        public ItemGateway ItemGateway
        {
            get { return m_itemGateway; }
        }
        public SecurityGateway SecurityGateway
        {
            get { return m_securityGateway; }
        }
        public Connection VDFConnection
        {
            get 
            {
                // Without a SecurityContext cookie this returns null, even when a connection was
                // loaded during initialization.
                if (Request.Cookies.Get("SecurityContext") == null)
                { return null; }
                else
                {
                    return m_vdfConn; 
                }
            }
        }
        public PSSecurityContext BasePSSecurityContext
        {
            get { return m_psSecurityContext; }
        }
        public CultureInfo BaseCulture
        {
            get { return m_culture; }
        }
        public ConfigMgr ConfigMgrCommon
        {
            get
            {
                if (m_configMgrCommon == null)
                {
                    m_configMgrCommon = new ConfigMgr();
                }
                return m_configMgrCommon;
            }
        }
        public ConfigMgr ConfigMgrPerVault
        {
            get
            {
                if (m_configMgrPerVault == null)
                {
                    // Created on first use and scoped to the connection's server and vault, so it
                    // requires m_vdfConn to be non-null.
                    m_configMgrPerVault = new ConfigMgr(m_vdfConn.Server, m_vdfConn.Vault);
                }
                return m_configMgrPerVault;
            }
        }

        public bool IsItemsVisible
        {
            get
            {
                if (!m_boolCache.ContainsKey(ITEMS_ACTIVE))
                {
                    // The && short-circuits: a user without item permission gets false, and the
                    // DisplayItems setting is never read.
                    m_boolCache.Add(ITEMS_ACTIVE,
                            UserHasItemPermission && ConfigMgrPerVault.NodeValueIsTrue("DisplayItems"));
                }
                return m_boolCache[ITEMS_ACTIVE];
            }
        }

        public bool IsFilesVisible
        {
            get
            {
                if (!m_boolCache.ContainsKey(FILES_ACTIVE))
                {
                    // A non-Productstream server always shows files, e.g. IsProductstreamServer
                    // false gives true without reading DisplayFiles; otherwise the DisplayFiles
                    // setting decides.
                    m_boolCache.Add(FILES_ACTIVE,
                            (!IsProductstreamServer) || (ConfigMgrPerVault.NodeValueIsTrue("DisplayFiles")));
                }
                return m_boolCache[FILES_ACTIVE];
            }
        }

        public bool IsEffectiveOnly
        {
            get
            {
                if (!m_boolCache.ContainsKey(EFFECTIVE_ONLY))
                {
                    m_boolCache.Add(EFFECTIVE_ONLY, ConfigMgrPerVault.NodeValueIsTrue("DisplayEffectiveOnly"));
                }
                return m_boolCache[EFFECTIVE_ONLY];
            }
        }

        public bool IsReleasedOnly
        {
            get
            {
                if(!m_boolCache.ContainsKey(RELEASED_ONLY))
                {
                    m_boolCache.Add(RELEASED_ONLY, 
                        ConfigMgrPerVault.NodeValueIsTrue("DisplayReleasedOnly"));
                }
                return m_boolCache[RELEASED_ONLY];                    
            }
        }

        public bool IsReleasedFileOnly
        {
            get
            {
                if (!m_boolCache.ContainsKey(RELEASEDFILE_ONLY))
                {
                    m_boolCache.Add(RELEASEDFILE_ONLY,
                        ConfigMgrPerVault.NodeValueIsTrue("DisplayReleasedFileOnly"));
                }
                return m_boolCache[RELEASEDFILE_ONLY];
            }
        }
        public bool IsReferFromLogin
        {
            get
            {
                Uri httpUrl = Request.UrlReferrer;
                if (httpUrl != null)
                {
                    // Takes the last path segment of the referrer, e.g. a referrer ending in
                    // /app/Login.aspx?x=1 yields "Login.aspx", since the query is not part of
                    // Segments. The lowercase comparison then returns true.
                    string absoluteFile = httpUrl.Segments[httpUrl.Segments.Length - 1];
                    return absoluteFile.ToLower() == "login.aspx" ? true : false;
                }

                return false;
            }
        }
        public Connectivity.WebClient.Framework.GenericUtil FrameWorkGenericUtil
        {
            get
            {
                return m_genericUtil;
            }
        }
        public virtual IBreadCrumbProvider BreadCrumbProvider
        {
            get
            {
                // No breadcrumbs by default; derived pages override this to supply a provider.
                return null;
            }
        }
        #endregion
        #region Implementation of IPrintPreviewConsumer
        bool IPrintPreviewConsumer.Enabled
        {
            get { return true; }
        }

        /// <summary>
        /// Reports print preview as enabled, yet supplies no form data and returns null.
        /// </summary>
        FormData[] IPrintPreviewConsumer.GetFormData()
        {
            return null;
        }
        #endregion
    }
}
