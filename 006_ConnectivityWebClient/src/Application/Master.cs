using System;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// The global master class, every page has only one master page(except login)
    /// </summary>
    public partial class Master : System.Web.UI.MasterPage
    {
        #region Non-Public Events
        
        /// <summary>
        /// Page load event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Button visibility is set once, on the first load, and then relies on view
                    // state across postbacks.
                    NavigationBar.SetVisibleState(NavigationButtonIds.ItemsButtonId, BasePage.IsItemsVisible);
                    NavigationBar.SetVisibleState(NavigationButtonIds.FilesButtonId, BasePage.IsFilesVisible);
                    NavigationBar.SetVisibleState(NavigationButtonIds.ConfigButtonId, BasePage.IsUserAdministrator);
                }
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Public property, it used to fetch a navigation bar object
        /// </summary>
        public INavigationBar NavigationBar
        {
            get
            {
                return this.idNavigationBar;
            }
        }

        /// <summary>
        /// Determine if the quick search bar is visible
        /// </summary>
        public bool QuickSearchVisibile
        {
            set
            {
                this.idQuickSearch.Visible = value;
            }
        }

        /// <summary>
        /// Public property, it used to fetch a quick search bar object
        /// </summary>
        public IQuickSearch QuickSearch
        {
            get
            {
                return this.idQuickSearch;
            }
        }

        /// <summary>
        /// Control if a back to link button is visible.
        /// </summary>
        public bool BackToVisible
        {
            set
            {
                this.idBackTo.Visible = value;
            }
        }

        public PrintPreviewCtrl PrintPreview
        {
            get
            {
                return idPrintPreview;
            }
        }

        /// <summary>
        /// Public accessible type safe method for returning a reference to
        /// the BasePage object
        /// </summary>
        public BasePage BasePage
        {
            get { return this.Page as BasePage; }
        }

        /// <summary>
        /// Public property, which used to fetch text color from ConfigManager
        /// </summary>
        public string TextColor
        {
            get
            {
                // Falls back to black when the style configuration has no TextColor node.
                string textColor = BasePage.ConfigMgrCommon.GetConfigNodeStringByNodeName("TextColor", ConfigType.StyleConfig);
                textColor = (textColor == null) ? "000000" : textColor;
                return textColor;
            }
        }

        /// <summary>
        /// Public property, which used to fetch background color from ConfigManager
        /// </summary>
        public string BackgroundColor
        {
            get
            {
                // Falls back to white when the style configuration has no BackgroundColor node.
                string backgroundColor = BasePage.ConfigMgrCommon.GetConfigNodeStringByNodeName("BackgroundColor", ConfigType.StyleConfig);
                backgroundColor = (backgroundColor == null) ? "FFFFFF" : backgroundColor;
                return backgroundColor;
            }
        }

        #endregion

        /// <summary>
        /// The back-to control serves as the breadcrumb provider that pages reach through the
        /// master.
        /// </summary>
        public IBreadCrumbProvider BreadCrumbProvider
        {
            get
            {
                return idBackTo;
            }
        }
    }
}
