/*
 * Renders and handles a configuration page that only administrators may use, for per-user display
 * settings: background and text colors, header graphic, content search, and the column lists of
 * item and file grids. Page_Load checks the role, sets up breadcrumb and navigation, fills
 * localized labels on the first request only, and resolves both colors on every request from user
 * config, then system config, then a fixed default. Color and content-search buttons write or
 * delete nodes in the user config through ConfigMgrCommon. The grid "Change" buttons and the
 * display button redirect to other pages, passing the grid key in the query string where needed.
 */
using System;
using System.Web;
using System.Web.Profile;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;
using ASP;
using Connectivity.WebClient.Framework;
using Autodesk.Connectivity.WebServices;
using System.Collections.Generic;

namespace Connectivity.WebClient.Application
{
	/// <summary>
	/// Code-behind for the configuration page; it also declares that it needs session state and
	/// reports to the print-preview framework that printing is off.
	/// </summary>
	public class Configure : BasePage, IRequiresSessionState, IPrintPreviewConsumer
	{
		#region Controls

		protected Label labelTitle;
		protected Label backgroundLabel;
		protected Label graphicLabel;
		protected Button defaultHeaderBtn;
		protected Button changeGraphicBtn;
		protected Label colorLabel;
		protected Label sampleLabel;
		protected HtmlInputHidden hiddenText;
		protected Button defaultColorBtn;
		protected Button changeColorBtn;
		protected Label textColorLabel;
		protected Label textColorSwatchLabel;
		protected HtmlInputHidden textColorHidden;
		protected Button defaultTextColorBtn;
		protected Button textColorBtn;
		protected Label searchAttributesLabel;
		protected Label contentSearchLabel;
		protected Label contentSearchConfig;
		protected Button defaultContentSearchBtn;
		protected Button changeContentSearchBtn;
		protected Label itemListAttributesLabel;
		protected Label itemLable;
		protected Button changeItemBtn;
		protected Label itemColumnsLabel;
		protected Label bomLabel;
		protected Button changeBomBtn;
		protected Label bomColumnsLabel;
		protected Label itemWhereUsedLabel;
		protected Button changeItemWhereUsedBtn;
		protected Label itemWhereUsedColumnsLabel;
		protected HtmlGenericControl itemAttributesDiv;
		protected Label fileListAttributesLabel;
		protected Label fileLabel;
		protected Button changeFileBtn;
		protected Label fileColumnsLabel;
		protected Label usesLabel;
		protected Button changeUsesBtn;
		protected Label usesColumnsLabel;
		protected Label historyLabel;
		protected Button changeHistoryBtn;
		protected Label historyColumnsLabel;
		protected Label fileWhereUsedLabel;
		protected Button changeFileWhereUsedBtn;
		protected Label fileWhereUsedColumnsLabel;
		protected HtmlGenericControl fileAttributesDiv;
		protected Label displayLabel;
		protected HtmlInputCheckBox showItemCheckBox;
		protected HtmlInputCheckBox showReleaseCheckBox;
		protected HtmlInputCheckBox showEffRevCheckBox;
		protected HtmlGenericControl itemDisplaySettingDiv;
		protected HtmlInputCheckBox ShowFileCheckBox;
		protected HtmlInputCheckBox showReleaseFileCheckBox;
		protected Button changeDisplayBtn;

		#endregion

		#region Members

		
		/// <summary>
		/// Hex color strings kept without a leading "#"; every place that builds a Color adds the
		/// "#" itself.
		/// </summary>
		protected string m_bgColor = string.Empty;
        protected string m_textColor = string.Empty;
		protected int m_historyCount = -1;

		#endregion

		#region Control Properties

		protected DefaultProfile Profile
		{ 
			get 
			{
				return (DefaultProfile)Context.Profile;
			}
		}
		
		protected global_asax ApplicationInstance
		{
			get 
			{
				return (global_asax)Context.ApplicationInstance;
			}
		}
		
		/// <summary>
		/// Hides the base Master property so callers get the typed master page that owns the
		/// breadcrumb and navigation bar.
		/// </summary>
		public new Master Master
		{
			get { return (Master)(System.Web.UI.MasterPage)base.Master; }
		}

		public Master MasterPage
		{
			get { return this.Master;}
		}
		#endregion

        #region Events

		#region Object Events
		/// <summary>
		/// On load event.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">Event.</param>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Any exception in the setup, including the role check, is caught below and shown in a
			// message box, so the rest of the page setup is skipped.
			try
			{
				// The role check runs on every request, postbacks included, before any control is
				// touched.
				if(!SecurityGateway.UserHasAdministratorRole())
				{
					// Both branches raise the same code; the coming-from-login case also passes
					// true as the second argument.
					if (IsReferFromLogin)
					{
						throw new ExplorerException(Convert.ToInt32(SecurityExCode.ADMIN_ROLE_REQUIRED), true);
					}
					else
					{
						throw new ExplorerException(Convert.ToInt32(SecurityExCode.ADMIN_ROLE_REQUIRED));
					}
				}

				this.Master.BreadCrumbProvider.Activate(BreadCrumbLabels.Configuration.Level, BreadCrumbLabels.Configuration.Id, GetLocalizedString("IDS_BC_CONFIGURATION"), Request.Url.AbsoluteUri, -1);
				this.Master.NavigationBar.SetActiveButton(NavigationButtonIds.ConfigButtonId);
				this.Master.QuickSearchVisibile = false;

				this.Title = GetLocalizedString("IDS_CONFIGURE_TITLE");
                // Labels and checkboxes are filled only on the first request; on postback they
                // keep the values that view state restores.
                if (!IsPostBack)
                {
					
					this.labelTitle.Text = GetLocalizedString("IDS_CONFIG_CONFIGUIBOLDLABEL_TEXT");
					this.backgroundLabel.Text = GetLocalizedString("IDS_CONFIG_BACKGROUNDLABEL_TEXT");
					this.graphicLabel.Text = GetLocalizedString("IDS_CONFIG_GRAPHICLABEL_TEXT");
					this.changeGraphicBtn.Text = GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
					this.defaultHeaderBtn.Text = GetLocalizedString("IDS_CONFIG_DEFAULTBTN_TEXT");
					this.colorLabel.Text = GetLocalizedString("IDS_CONFIG_COLORLABEL_TEXT");
					this.changeColorBtn.Text = GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
					this.defaultColorBtn.Text = GetLocalizedString("IDS_CONFIG_DEFAULTBTN_TEXT");
					this.textColorLabel.Text = GetLocalizedString("IDS_CONFIG_TEXTCOLORLABEL_TEXT");
					this.textColorBtn.Text = GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
					this.defaultTextColorBtn.Text = GetLocalizedString("IDS_CONFIG_DEFAULTBTN_TEXT");
					this.searchAttributesLabel.Text = GetLocalizedString("IDS_CONFIG_SEARCHATTRIBUTESLABEL_TEXT");
					this.contentSearchLabel.Text = GetLocalizedString("IDS_CONFIG_CONTENTSEARCHLABEL_TEXT");
					this.defaultContentSearchBtn.Text = GetLocalizedString("IDS_CONFIG_DEFAULTBTN_TEXT");
					this.changeContentSearchBtn.Text = GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");

					// The item column section is hidden when items are turned off or the user
					// lacks item permission; otherwise each grid's current columns are shown as a
					// list of names separated by line breaks.
					if (!IsItemsVisible || !UserHasItemPermission)
					{
						this.itemAttributesDiv.Visible = false;
					}
					else
					{
						this.itemListAttributesLabel.Text = GetLocalizedString("IDS_CONFIG_ITEMCOLUMNSLABEL_TEXT");
						this.changeItemBtn.Text = GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
						this.itemLable.Text = GetLocalizedString("IDS_CONFIG_ITEMLABEL_TEXT");
						this.itemColumnsLabel.Text = this.LoadGridCustomizeInfo("ItemList");

						this.changeBomBtn.Text = GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
						this.bomLabel.Text = GetLocalizedString("IDS_CONFIG_BOMLABEL_TEXT");
						this.bomColumnsLabel.Text = this.LoadGridCustomizeInfo("ItemBOM");

						this.changeItemWhereUsedBtn.Text = GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
						this.itemWhereUsedLabel.Text = GetLocalizedString("IDS_CONFIG_ITEMWHEREUSEDLABEL_TEXT");
						this.itemWhereUsedColumnsLabel.Text = this.LoadGridCustomizeInfo("ItemWhereUsed");

					}
					// This test reads the item div's visibility set just above. The file section
					// is hidden only when files are off and the item section is still shown, so at
					// least one of the two sections stays visible.
					if ((!IsFilesVisible) && this.itemAttributesDiv.Visible)
					{
						this.fileAttributesDiv.Visible = false;
					}
					else
					{
						this.fileListAttributesLabel.Text = this.GetLocalizedString("IDS_CONFIG_FILECOLUMNSLABEL_TEXT");
						this.changeFileBtn.Text = this.GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
						this.fileLabel.Text = this.GetLocalizedString("IDS_CONFIG_FILELABEL_TEXT");
						this.fileColumnsLabel.Text = this.LoadGridCustomizeInfo("FileList");

						this.changeUsesBtn.Text = this.GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
						this.usesLabel.Text = this.GetLocalizedString("IDS_CONFIG_USESLABEL_TEXT");
						this.usesColumnsLabel.Text = this.LoadGridCustomizeInfo("FileUses");

						this.changeHistoryBtn.Text = this.GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
						this.historyLabel.Text = this.GetLocalizedString("IDS_CONFIG_HISTORYLABEL_TEXT");
						this.historyColumnsLabel.Text = this.LoadGridCustomizeInfo("FileHistory");

						this.changeFileWhereUsedBtn.Text = this.GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");
						this.fileWhereUsedLabel.Text = this.GetLocalizedString("IDS_CONFIG_FILEWHEREUSEDLABEL_TEXT");
						this.fileWhereUsedColumnsLabel.Text = this.LoadGridCustomizeInfo("FileWhereUsed");
					}


					// Without item permission the item display checkboxes are hidden and a
					// file-only heading is used; the file checkboxes below are set in both cases.
					if (!UserHasItemPermission)
					{
						this.itemDisplaySettingDiv.Visible = false;
						this.displayLabel.Text = this.GetLocalizedString("IDS_CONFIGFILE_DISPLAY_TEXT");
					}
					else
					{
						this.showEffRevCheckBox.Checked = this.IsEffectiveOnly;
						this.showReleaseCheckBox.Checked = this.IsReleasedOnly;
						this.showItemCheckBox.Checked = this.IsItemsVisible;
						this.displayLabel.Text = this.GetLocalizedString("IDS_CONFIG_DISPLAY_TEXT");
					}
					this.changeDisplayBtn.Text = this.GetLocalizedString("IDS_CONFIG_CHANGEBTN_TEXT");

					this.ShowFileCheckBox.Checked = this.IsFilesVisible;
					this.showReleaseFileCheckBox.Checked = this.IsReleasedFileOnly;
                }

				// Each color comes from the user node first, then the system node, then a fixed
				// default. For example, with no user value and a system value of "EEEEEE",
				// m_bgColor is "EEEEEE".
				m_bgColor = ConfigMgrCommon.GetConfigNodeStringByNodeName("BackgroundColor", ConfigType.User);
				if (m_bgColor == null)
				{
					m_bgColor = ConfigMgrCommon.GetConfigNodeStringByNodeName("BackgroundColor", ConfigType.System);
				}
				if (m_bgColor == null)
				{
					m_bgColor = "FFFFFF";
				}
				m_textColor = ConfigMgrCommon.GetConfigNodeStringByNodeName("TextColor", ConfigType.User);
				if (m_textColor == null)
				{
					m_textColor = ConfigMgrCommon.GetConfigNodeStringByNodeName("TextColor", ConfigType.System);
				}
				if (m_textColor == null)
				{
					m_textColor = "000000";
				}

				// A value already in the hidden field, such as a color picked before a postback,
				// takes priority over the stored config. The field is seeded from config only when
				// it is empty.
				if (textColorHidden.Value != string.Empty)
				{
					textColorSwatchLabel.BackColor = Color.FromName("#" + textColorHidden.Value);
				}
				else
				{
					textColorHidden.Value = m_textColor;
					textColorSwatchLabel.BackColor = Color.FromName("#" + m_textColor);
				}
				if (ConfigMgrCommon.NodeValueIsTrue("ContentSearch"))
				{
					this.contentSearchConfig.Text = GetLocalizedString("IDS_CONFIG_CONTENT_SEARCH_YES");
				}
				else
				{
					this.contentSearchConfig.Text = GetLocalizedString("IDS_CONFIG_CONTENT_SEARCH_NO");
				}
				// Binding runs last, after both color fields are resolved, so any binding
				// expression on the page that reads them gets the final values.
				this.DataBind();
			}
			catch (Exception exp)
			{
				ExplorerMessageBox.Show(exp);
			}
		}
		#endregion

            #region Web Form Designer generated code
            override protected void OnInit(EventArgs e)
            {
                //
                // CODEGEN: This call is required by the ASP.NET Web Form Designer.
                //
                InitializeComponent();
                base.OnInit(e);
            }

            /// <summary>
            /// Required method for Designer support - do not modify
            /// the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent()
            {
            }
            #endregion
			
			#region Helper Functions
			/// <summary>
			/// Builds the HTML text for one grid's column list by matching the saved column ids
			/// against the property definitions for that grid type. An unknown key leaves
			/// columnInfo empty and returns an empty string.
			/// </summary>
			private string LoadGridCustomizeInfo(string serviceName)
			{
				List<long> columnInfo = new List<long>();
				Dictionary<long, WebPropertyDefinition> allPropDefs = new Dictionary<long, WebPropertyDefinition>();
				string result = string.Empty;

				switch (serviceName)
				{
					case "ItemList":
					case "ItemBOM":
					case "ItemWhereUsed":
						WebItemPersistentObject item = new WebItemPersistentObject(serviceName);

						// The BOM grid reads its names from the BOM property set, and the other
						// two item grids read from the general item set.
						if (serviceName == "ItemBOM")
							allPropDefs = ItemGateway.GetAllItemBomPropertyDefinitions();
						else
							allPropDefs = ItemGateway.GetAllItemPropertyDefinitions();

						columnInfo = item.LoadProperties(serviceName);
						break;
					case "FileList":
					case "FileUses":
					case "FileHistory":
					case "FileWhereUsed":
						WebFilePersistentObject file = new WebFilePersistentObject(serviceName);
						allPropDefs = FileGateway.GetAllFilePropertyDefinitions();
						columnInfo = file.LoadProperties(serviceName);
						break;
				}				

				// Output follows the saved column order. Ids with no matching definition are
				// skipped. For ids [3, 7, 9] with definitions only for 3 ("A") and 9 ("C"), the
				// result is "A<br>C<br>".
				foreach (long property in columnInfo)
					if (allPropDefs.ContainsKey(property))
					{
						WebPropertyDefinition propDef = allPropDefs[property];
						result = result + propDef.DisplayName + "<br>";
					}
				return result;
			}
		#endregion

		#region Buttons
		/// <summary>
		/// The background color is saved only when the hidden field has a value. The text color is
		/// saved whenever the field is not null.
		/// </summary>
		protected void color_Click(object sender, EventArgs e)
		{
			m_bgColor = hiddenText.Value;
			if (m_bgColor != null && m_bgColor != string.Empty)
			{
				ConfigMgrCommon.OverWrite("BackgroundColor", ConfigType.User, m_bgColor);
			}
			m_textColor = textColorHidden.Value;
			if (m_textColor != null)
			{
				ConfigMgrCommon.OverWrite("TextColor", ConfigType.User, m_textColor);
			}
		}

		/// <summary>
		/// Response.Redirect with a single argument ends the current response, so nothing after it
		/// in the request runs.
		/// </summary>
		protected void changeGraphicBtn_Click(object sender, System.EventArgs e)
		{
			Response.Redirect( "GraphicUpload.aspx");
		}

		/// <summary>
		/// Removing the user node lets whatever lies beneath it in the config apply again.
		/// </summary>
		protected void defaultHeaderBtn_Click(object sender, System.EventArgs e)
		{
			ConfigMgrCommon.DeleteNodeInXML("HeaderGraphic", ConfigType.User);
		}

		/// <summary>
		/// Resets the swatch and the hidden field at once, so the page shows white on this
		/// postback, then deletes the user node so later loads fall back to system config or the
		/// default.
		/// </summary>
		protected void defaultColorBtn_Click(object sender, System.EventArgs e)
		{
			m_bgColor = "FFFFFF";
			hiddenText.Value = m_bgColor;
			sampleLabel.BackColor = System.Drawing.Color.FromName("#" + m_bgColor);
			ConfigMgrCommon.DeleteNodeInXML("BackgroundColor", ConfigType.User);
		}

		/// <summary>
		/// Mirrors the background reset for the text color. Because Page_Load runs first and seeds
		/// the swatch from the old hidden value, this handler overwrites it afterwards.
		/// </summary>
		protected void defaultTextColorBtn_Click(object sender, System.EventArgs e)
		{
			m_textColor = "000000";
			textColorHidden.Value = m_textColor;
			textColorSwatchLabel.BackColor = System.Drawing.Color.FromName("#" + m_textColor);
			ConfigMgrCommon.DeleteNodeInXML("TextColor", ConfigType.User);
		}

		protected void changeItemBtn_Click(object sender, EventArgs e)
		{
			this.RedirectToCustomizeViewPage("ItemList");
		}

		protected void changeBomBtn_Click(object sender, EventArgs e)
		{
			this.RedirectToCustomizeViewPage("ItemBOM");
		}

		protected void changeItemWhereUsedBtn_Click(object sender, EventArgs e)
		{
			this.RedirectToCustomizeViewPage("ItemWhereUsed");
		}

		protected void changeFileBtn_Click(object sender, EventArgs e)
		{
			this.RedirectToCustomizeViewPage("FileList");
		}

		protected void changeUsesBtn_Click(object sender, EventArgs e)
		{
			this.RedirectToCustomizeViewPage("FileUses");
		}

		protected void changeHistoryBtn_Click(object sender, EventArgs e)
		{
			this.RedirectToCustomizeViewPage("FileHistory");
		}

		protected void changeFileWhereUsedBtn_Click(object sender, EventArgs e)
		{
			this.RedirectToCustomizeViewPage("FileWhereUsed");
		}

		/// <summary>
		/// The grid key passed here is the same key LoadGridCustomizeInfo uses, so the customize
		/// page edits the list shown on this page.
		/// </summary>
		private void RedirectToCustomizeViewPage(string curType)
		{
			this.Response.Redirect("CustomizeView.aspx?CurType=" + curType);
		}

		protected void changeDisplayBtn_Click(object sender, EventArgs e)
		{
			Response.Redirect("DisplaySettingsConfig.aspx");
		}

		/// <summary>
		/// Toggles content search from its current effective value by writing the opposite as a
		/// user node, then updates the label to match. The label is not reloaded because Page_Load
		/// has already run for this request.
		/// </summary>
		protected void changeContentSearchBtn_Click(object sender, EventArgs e)
		{
			if (ConfigMgrCommon.NodeValueIsTrue("ContentSearch"))
			{
				ConfigMgrCommon.OverWrite("ContentSearch", ConfigType.User, "false");
				this.contentSearchConfig.Text = GetLocalizedString("IDS_CONFIG_CONTENT_SEARCH_NO");
			}
			else
			{
				ConfigMgrCommon.OverWrite("ContentSearch", ConfigType.User, "true");
				this.contentSearchConfig.Text = GetLocalizedString("IDS_CONFIG_CONTENT_SEARCH_YES");
			}
		}

		/// <summary>
		/// Unlike the color defaults, this writes an explicit "false" to the user node instead of
		/// deleting it.
		/// </summary>
		protected void defaultContentSearchBtn_Click(object sender, EventArgs e)
		{
			ConfigMgrCommon.OverWrite("ContentSearch", ConfigType.User, "false");
			this.contentSearchConfig.Text = GetLocalizedString("IDS_CONFIG_CONTENT_SEARCH_NO");
		}
		#endregion

		#region IPrintPreviewConsumer Members

		/// <summary>
		/// Set the enabled flag for printing
		/// </summary>
		bool IPrintPreviewConsumer.Enabled
		{
		    // Explicit interface member; print preview is always reported as disabled for this
		    // page.
		    get 
            {
                return false;
            }
		}
		#endregion

        #endregion
	}
}
