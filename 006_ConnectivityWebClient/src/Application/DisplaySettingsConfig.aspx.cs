/*
 * Lets an administrator choose which items and files the explorer displays, and saves those
 * choices as per-user settings for the vault. On first load, Page_Load copies the current settings
 * into checkboxes. It disables the boxes that depend on an unchecked item or file box, and mirrors
 * each box into a hidden field as "True" or "False". doneBtn_Click later writes the hidden-field
 * strings, not the checkboxes, to the per-vault configuration and returns to Configure.aspx. On
 * the way out, the initial effective-only state kept in ViewState decides whether a cookie is set.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.SessionState;

using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
	/// <summary>
	/// Summary description for DisplaySettingsConfig.
	/// </summary>
	public class DisplaySettingsConfig : BasePage, IPrintPreviewConsumer
	{
        protected Label displayLabel;
        /// <summary>
        /// Each checkbox is paired with the hidden field that follows it, which carries its state
        /// as a string; doneBtn_Click persists those hidden fields, not the boxes.
        /// </summary>
        protected HtmlInputCheckBox showItemCheckBox;
        protected HtmlInputHidden ItemsChecked;
        protected HtmlInputCheckBox showReleaseCheckBox;
        protected HtmlInputHidden RelChecked;
        protected HtmlInputCheckBox showEffRevCheckBox;
        protected HtmlInputHidden EffChecked;
        /// <summary>
        /// Wraps the item-related settings and is hidden when the user has no item permission.
        /// </summary>
        protected HtmlGenericControl itemDisplaySettingDiv;
        protected HtmlInputCheckBox showFileCheckBox;
        protected HtmlInputHidden FilesChecked;
        protected HtmlInputCheckBox showReleaseFileCheckBox;
        protected HtmlInputHidden RelFileChecked;
        protected Button doneBtn;
        protected Button cancelBtn;

        /// <summary>
        /// Cookie set to "True" by doneBtn_Click when effective-only display was on at first load
        /// and is now being turned off.
        /// </summary>
        private const string m_showEffRevCookie = "PSExplorer#ShowEffRev";
        #region Master Accessor Methods

        /// Typesafe access to Master page and controls
        
        public Master MasterPage { get { return Master; } }

        #endregion
		#region [WebForm Events]
		protected void Page_Load(object sender, System.EventArgs e)
		{
            try
            {
                // Non-administrators are stopped here, and the extra true argument is passed only
                // when the request came from the login page. The catch below shows the exception
                // in a message box, so none of the setup runs.
                if (!this.SecurityGateway.UserHasAdministratorRole())
                {
                    if (IsReferFromLogin)
                        throw new ExplorerException(Convert.ToInt32(SecurityExCode.NoConfigurePermission),true);
                    else
                        throw new ExplorerException(Convert.ToInt32(SecurityExCode.NoConfigurePermission));
                }

                if (!IsPostBack)
                {
                    string pageTitle = GetLocalizedString("IDS_CONFIG_DISPLAY_TEXT");
                    // Without item permission, the item section is hidden, the title switches to
                    // the files-only text, and the item boxes keep their markup defaults.
                    if (!UserHasItemPermission)
                    {
                        itemDisplaySettingDiv.Visible = false;
                        pageTitle = GetLocalizedString("IDS_CONFIGFILE_DISPLAY_TEXT");
                    }
                    else
                    {
                        showEffRevCheckBox.Checked = IsEffectiveOnly;
                        showReleaseCheckBox.Checked = IsReleasedOnly;
                        showItemCheckBox.Checked = IsItemsVisible;
                    }
                    showFileCheckBox.Checked = IsFilesVisible;
                    showReleaseFileCheckBox.Checked = IsReleasedFileOnly;

                    // A cleared files box disables the item and released-file boxes, and a cleared
                    // items box disables the files, effective-revision and released boxes. If both
                    // start cleared, all five end up disabled.
                    if (!showFileCheckBox.Checked)
                    {
                        showItemCheckBox.Disabled = true;
                        showReleaseFileCheckBox.Disabled = true;
                    }
                    else
                    {
                        showItemCheckBox.Disabled = false;
                        showReleaseFileCheckBox.Disabled = false;
                    }
                    if (!showItemCheckBox.Checked)
                    {
                        showFileCheckBox.Disabled = true;
                        showEffRevCheckBox.Disabled = true;
                        showReleaseCheckBox.Disabled = true;
                    }
                    else
                    {
                        showFileCheckBox.Disabled = false;
                        showEffRevCheckBox.Disabled = false;
                        showReleaseCheckBox.Disabled = false;
                    }

                    // bool.ToString gives "True" or "False", which Boolean.Parse in doneBtn_Click
                    // reads back.
                    ItemsChecked.Value = showItemCheckBox.Checked.ToString();
                    FilesChecked.Value = showFileCheckBox.Checked.ToString();
                    EffChecked.Value = showEffRevCheckBox.Checked.ToString();
                    RelChecked.Value = showReleaseCheckBox.Checked.ToString();
                    RelFileChecked.Value = showReleaseFileCheckBox.Checked.ToString();

                    Page.Title = pageTitle;
                    BreadCrumbProvider.Activate(BreadCrumbLabels.ConfigurationEdit.Level, BreadCrumbLabels.ConfigurationEdit.Id, pageTitle, -1);
                    Master.NavigationBar.SetActiveButton(NavigationButtonIds.ConfigButtonId);
                    Master.QuickSearchVisibile = false;

                    displayLabel.Text = pageTitle;

                    doneBtn.Text = GetLocalizedString("IDS_CONFIG_DONEBTN_TEXT");
                    cancelBtn.Text = GetLocalizedString("IDS_CONFIG_CANCELBTN_TEXT");
                   
                    // Written only on first load and read on postback by doneBtn_Click to detect
                    // that effective-only display was switched off.
                    ViewState["showeffonly"] = showEffRevCheckBox.Checked;
                }

            }
            catch(System.Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
		}        

		#endregion [WebForm Events]
        
        # region events

        protected void doneBtn_Click(object sender, System.EventArgs e)
        {


            // Each setting is overwritten at user scope with the raw hidden-field string, and
            // nothing here checks that it is a valid boolean.
            this.ConfigMgrPerVault.OverWrite("DisplayEffectiveOnly",
                ConfigType.User, EffChecked.Value);
            this.ConfigMgrPerVault.OverWrite("DisplayReleasedOnly",
                ConfigType.User, RelChecked.Value);
            this.ConfigMgrPerVault.OverWrite("DisplayItems",
                ConfigType.User, ItemsChecked.Value);
            this.ConfigMgrPerVault.OverWrite("DisplayFiles",
                ConfigType.User, FilesChecked.Value);
            this.ConfigMgrPerVault.OverWrite("DisplayReleasedFileOnly",
                ConfigType.User, RelFileChecked.Value);
            // Boolean.Parse throws if the hidden field holds anything other than a true/false
            // string, and this handler has no catch. Example: an initial True and a submitted
            // "False" set the cookie; any other combination leaves it untouched.
            if (Boolean.Parse(ViewState["showeffonly"].ToString()) && !Boolean.Parse(EffChecked.Value))
            {
                FrameWorkGenericUtil.SetCookie(m_showEffRevCookie, "True");
            }
            // Response.Redirect ends the request, so nothing after it runs.
            Response.Redirect("Configure.aspx");


        }


        protected void cancelBtn_Click(object sender, System.EventArgs args)
        {
            Response.Redirect("Configure.aspx");
        }
        #endregion

        public override IBreadCrumbProvider BreadCrumbProvider
        {
            // Breadcrumbs come from the master page, so the Activate call in Page_Load updates the
            // master's trail.
            get { return this.Master.BreadCrumbProvider; }
        }
        // ************************* IPrintPreviewConsumer **************************	
        bool IPrintPreviewConsumer.Enabled
		{
			get
			{
				// Print preview is always off for this settings page.
				return false;
			}
		}

        // *****************************************************************
        protected DefaultProfile Profile
        {
            get { return Context.Profile as DefaultProfile; }
        }

        #region Master Accessor Methods

        /// Typesafe access to Master page and controls

        protected ASP.global_asax ApplicationInstance { get { return this.Context.ApplicationInstance as ASP.global_asax; } }
        public new Master Master
        {
            // The as cast yields null if the page runs under a different master type, and
            // MasterPage and every Master call in Page_Load depend on it.
            get { return base.Master as Master; }
        }

        #endregion

	}
}
