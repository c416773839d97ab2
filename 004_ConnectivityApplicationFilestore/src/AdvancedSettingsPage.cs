/*
 * Admin settings tab with two buttons. The connection button reopens the sign-in dialog in
 * reconfigure mode, and only after a successful sign-in does it reset the web session and refresh
 * the navigation tree and views. The advanced button opens a modal advanced settings dialog and
 * validates the file stores only when that dialog closes with OK. The tab loads no data of its
 * own, so its initializer has nothing to fail on.
 */
using Connectivity.Explorer.Admin;
using System;
using System.Windows.Forms;

namespace Connectivity.Application.FilestoreConsole
{
    public partial class AdvancedSettingsPage : AdminTab, IAdminInitializer
    {
        #region Constructor

        /// <summary>
        /// initialize AdvancedSettingsPage
        /// </summary>
        public AdvancedSettingsPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize the data
        /// </summary>
        /// <param name="rightsType">Admin tab rights types</param>
        /// <returns>bool</returns>
        public bool Initialize(AdminToolRightsTypeEnum rightsType)
        {
            // Nothing needs loading, so initialization succeeds for every rights type.
            return true;
        }

        #endregion

        #region Overriden Methods

        #region AdminTabs Members

        /// <summary>
        /// Label
        /// </summary>
        public override string Label
        {
            get
            {
                return Resource.ResourceUtil.GetString("AdvancedSettingsPageTitle");
            }
        }

        /// <summary>
        /// Help keyword
        /// </summary>
        public override string HelpKeyword
        {
            get
            {
                return "ID_AVFS_SETTINGS.htm";
            }
        }

        /// <summary>
        /// Admin tab rights type
        /// </summary>
        public override AdminToolRightsTypeEnum AdminTabType
        {
            get
            {
                // Declares the tab as requiring Admin rights.
                return AdminToolRightsTypeEnum.Admin;
            }
        }

        #endregion


        #endregion

        #region Event Handler

        private void m_advancedSettingsButton_Click(object sender, EventArgs e)
        {
            AdvancedSettingsForm advSet = new AdvancedSettingsForm();
            DialogResult result = advSet.ShowDialog();
            // Cancel or close leaves the file stores unvalidated; only an OK result reaches the
            // validation call.
            if (result != DialogResult.OK)
            {
                return;
            }
            ValidationUtil.ValidateFileStores();
        }

        private void m_basicSettingsButton_Click(object sender, EventArgs e)
        {
            // Passing true opens the sign-in form in reconfigure mode. The session reset and
            // refresh run only when the form returns OK.
            if (SignInCommand.Signin(true) == DialogResult.OK)
            {
                ConfigUtil.ResetWebSession();
                CommandUtil.CommonUtil.RefreshNavigationTreeAndViews();
            }
        }

        #endregion
    }
}
