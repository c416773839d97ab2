/*
 * Lets an administrator choose which property columns one of seven list views shows, picked by the
 * CurType query value, and saves that choice as the view's string list in the per-vault
 * configuration. Page_Load checks the administrator role, sets the labels, and on every request
 * loads all property definitions for the view's object kind into m_tableAll. On first load it
 * fills the selected list from the stored list, or from the default properties when none is
 * stored, and puts every other definition in the available list. The Done handler reads the
 * selected ids from a hidden field, overwrites the stored list and returns to Configure.aspx.
 */
namespace Connectivity.WebClient.Application
{
    using System;
    using System.Web.UI.WebControls;
    using System.Web.UI.HtmlControls;
    using System.Collections.Generic;
	using Connectivity.WebClient.Framework;

	public partial class CustomizeView : BasePage, IPrintPreviewConsumer
	{
        /// <summary>
        /// Page_Load runs before the button handlers on a postback, so m_type and m_tableAll are
        /// set again here on every request, and doneBtn_Click relies on that for m_type.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // A user without the administrator role gets an ExplorerException, built with an
                // extra true argument when the request came from the login page; the catch below
                // shows it, and nothing after this point runs.
                if (!SecurityGateway.UserHasAdministratorRole())
                {
                    if (IsReferFromLogin)
                    {
                        throw new ExplorerException(
                            Convert.ToInt32(SecurityExCode.NoAdminRights),
                            true);
                    }

                    throw new ExplorerException(
                        Convert.ToInt32(SecurityExCode.NoAdminRights));
                }

                this.Master.BreadCrumbProvider.Activate(
                    BreadCrumbLabels.ConfigurationEdit.Level,
                    BreadCrumbLabels.ConfigurationEdit.Id,
                    GetLocalizedString("IDS_BC_CONFIGURATIONEDIT"),
                    -1);
                this.Master.NavigationBar.SetActiveButton(NavigationButtonIds.ConfigButtonId);

                this.Master.QuickSearchVisibile = false;

                // m_type is null when CurType is missing, so both switches take their default
                // branch and m_tableAll stays empty.
                m_type = Request.QueryString["CurType"];
                string strTitle = GetLocalizedString("IDS_CONFIG_ATTR_TITLE");
                // The title is the common prefix plus a suffix for the view type; an unknown type
                // leaves labelTitle's text unchanged.
                switch (m_type)
                {
                    case "ItemList":
                        this.labelTitle.Text = strTitle + GetLocalizedString("IDS_CONFIG_ATTR_ITEM");
                        break;
                    case "ItemBOM":
                        this.labelTitle.Text = strTitle + GetLocalizedString("IDS_CONFIG_ATTR_ITEM_BOM");
                        break;
                    case "ItemWhereUsed":
                        this.labelTitle.Text = strTitle + GetLocalizedString("IDS_CONFIG_ATTR_ITEM_WHEREUSED");
                        break;
                    case "FileList":
                        this.labelTitle.Text = strTitle + GetLocalizedString("IDS_CONFIG_ATTR_FILE");
                        break;
                    case "FileUses":
                        this.labelTitle.Text = strTitle + GetLocalizedString("IDS_CONFIG_ATTR_FILE_USED");
                        break;
                    case "FileWhereUsed":
                        this.labelTitle.Text = strTitle + GetLocalizedString("IDS_CONFIG_ATTR_FILE_WHEREUSED");
                        break;
                    case "FileHistory":
                        this.labelTitle.Text = strTitle + GetLocalizedString("IDS_CONFIG_ATTR_FILE_HISTORY");
                        break;
                    default:
                        break;
                }
                this.discriptionlabel1.Text = GetLocalizedString("IDS_CONFIG_CONFIGGRIDDISCLABEL_TEXT");
                this.discriptionlabel2.Text = GetLocalizedString("IDS_CONFIG_CONFIGGRIDDISCLABEL2_TEXT");
                this.Label1.Text = GetLocalizedString("IDS_CUSTOMIZEFORM_LABEL1_TEXT");
                this.Label2.Text = GetLocalizedString("IDS_CUSTOMIZEFORM_LABEL2_TEXT");
                this.m_addButton.Value = GetLocalizedString("IDS_CUSTOMIZEFORM_ADDBTN_TEXT");
                this.m_removeButton.Value = GetLocalizedString("IDS_CUSTOMIZEFORM_REMOVEBTN_TEXT");
                this.m_moveDownButton.Value = GetLocalizedString("IDS_CUSTOMIZEFORM_MOVEDOWNBTN_TEXT");
                this.m_moveUpButton.Value = GetLocalizedString("IDS_CUSTOMIZEFORM_MOVEUPBTN_TEXT");
                this.doneBtn.Text = GetLocalizedString("IDS_CUSTOMIZEFORM_OKBTN_TEXT");
                this.cancelBtn.Text = GetLocalizedString("IDS_CONFIG_CANCELBTN_TEXT");

                // get customize display values
                List<string> selectedPropNames = ConfigMgrPerVault.GetConfigNodeStringListByNodeName(m_type,
                    ConfigType.ConfigModule);

                // get all available columns
                switch (m_type)
                {
                    // FileUses, FileWhereUsed and FileHistory share the file version definitions,
                    // and ItemList and ItemWhereUsed share the item definitions; each table is
                    // keyed by property id.
                    case "ItemBOM":
                        m_tableAll = ItemGateway.GetAllItemBomPropertyDefinitions();
                        break;
                    case "FileUses":
                    case "FileWhereUsed":
                    case "FileHistory":
                        m_tableAll = FileGateway.GetAllFileVersionPropertyDefinitions();
                        break;
                    case "ItemList":
                    case "ItemWhereUsed":
                        m_tableAll = ItemGateway.GetAllItemPropertyDefinitions();
                        break;
                    case "FileList":
                        m_tableAll = FileGateway.GetAllFilePropertyDefinitions();
                        break;
                    default:
                        break;
                }

                // initiate page
                if (!this.Page.IsPostBack)
                {
                    // The lists are built only on the first request; a postback does not rebuild
                    // them here.
                    m_allFieldsListBox.Items.Clear();
                    m_selFieldsListBox.Items.Clear();

                    // A null or empty stored list falls back to the defaults for the view type.
                    if (selectedPropNames != null && selectedPropNames.Count > 0)
                    {
                        LoadCustomizedProperties(selectedPropNames);
                    }
                    else
                    {
                        LoadDefaultProperties();
                    }
                    // Only the available list is sorted; the selected list keeps its stored or
                    // default order.
                    GenericUtil.SortList(m_allFieldsListBox);
                    this.Page.Title = GetLocalizedString("IDS_CUSTOMIZEFORM_TITLE_TEXT");
                }
            }
            catch (Exception ex)
            {
                // Every exception above, including the role check, ends here and is shown in the
                // message box.
                ExplorerMessageBox.Show(ex);
            }
        }

        #region Web Form Designer generated code

        protected override void OnInit(EventArgs e)
        {
            //
            // CODEGEN: This call is required by the ASP.NET Web Form Designer.
            //
            InitializeComponent();
            base.OnInit(e);
        }

        private void InitializeComponent()
        {
        }
		#endregion

		#region Event Handler
		/// <summary>
		/// Saves the selected column ids for the current view type, then returns to the
		/// configuration page.
		/// </summary>
		protected void doneBtn_Click(Object sender, EventArgs e)
		{
            // saving values to Customize section
            string[] propArray = null;
			// The hidden field holds the selected ids as comma-separated text; for example
			// "12,7,30" becomes ["12","7","30"] and is stored in that order, which
			// LoadCustomizedProperties restores later.
			string strHidden = this.m_hiddenSelectedList.Value;
			if (strHidden != null)
			{
				if (strHidden != string.Empty)
				{
					if (!strHidden.Equals(string.Empty))
					{
                        propArray = strHidden.Split(',');		
					}

                    // Reached only with a non-empty value; a null or empty value saves nothing and
                    // leaves the stored list as it was.
                    ConfigMgrPerVault.OverWrite(m_type, ConfigType.ConfigModule, propArray);
				}
			}
			
			// The redirect happens in every case, whether or not anything was saved.
			this.Response.Redirect("Configure.aspx");
		}

		protected void cancelBtn_Click(Object sender, EventArgs args)
		{
			this.Response.Redirect("Configure.aspx");
		}
		#endregion
		#region Private Methods
        /// <summary>
        /// Puts every definition whose id matches a stored name into the selected list and all
        /// others into the available list, then reorders the selected list to match the stored
        /// order.
        /// </summary>
        private void LoadCustomizedProperties(List<string> selectedPropNames)
        {
            // setting default display values
            Dictionary<long, WebPropertyDefinition> tableSel2 = new Dictionary<long,WebPropertyDefinition>(m_tableAll);

            // PART LIST - selecting all selected property display names and internal names from external view association
            Dictionary<long, WebPropertyDefinition>.Enumerator objSelPropEnumerator = m_tableAll.GetEnumerator();
            // Matches are added in dictionary enumeration order, not stored order; the last loop
            // below fixes the order.
            while (objSelPropEnumerator.MoveNext())
            {
                KeyValuePair<long, WebPropertyDefinition> myItem = objSelPropEnumerator.Current;
                WebPropertyDefinition property = (WebPropertyDefinition)myItem.Value;

                for (int j = 0; j < selectedPropNames.Count; j++)
                {
                    // Compares lower-cased text, so a stored name matches when it equals the
                    // decimal text of the property id.
                    if (selectedPropNames[j].ToString().ToLower() == property.Id.ToString().ToLower())
                    {
                        string strDispName = property.DisplayName;
                        long iInternalID = property.Id;

                        ListItem sacrifice = new ListItem(strDispName, iInternalID.ToString());
                        m_selFieldsListBox.Items.Add(sacrifice);

                        tableSel2.Remove(property.Id);
                    }
                }

                // Stops early once the selected list holds as many items as there are stored
                // names, which happens only when every stored name has matched.
                if (m_selFieldsListBox.Items.Count == selectedPropNames.Count)
                    break;
            }				
				
            // PART2 LIST - let left in tableSel contain all available but not selected property definitions
            objSelPropEnumerator = tableSel2.GetEnumerator();
            while (objSelPropEnumerator.MoveNext())
            {
                KeyValuePair<long, WebPropertyDefinition> myItem = objSelPropEnumerator.Current;
                WebPropertyDefinition property = (WebPropertyDefinition)myItem.Value;
            
                m_allFieldsListBox.Items.Add(
                    new ListItem(property.DisplayName, property.Id.ToString()));
            }

            // restore the stored order of the selected properties
            for (int i = 0; i < selectedPropNames.Count; i++)
            {
                // Swaps the item that matches stored name i into position i. Example: stored
                // ["30","10","20"] with list [10,20,30]; i=0 swaps 30 forward to give [30,20,10],
                // i=1 swaps 10 to give [30,10,20], and i=2 finds 20 already in place.
                for (int j = i; j < m_selFieldsListBox.Items.Count; j++)
                {
                    if (selectedPropNames[i].ToString().ToLower() == m_selFieldsListBox.Items[j].Value.ToLower())
                    {
                        ListItem obj1 = m_selFieldsListBox.Items[i];
                        ListItem obj2 = m_selFieldsListBox.Items[j];
                        // Because j is never less than i, replacing item i with obj2 leaves the
                        // old obj2 at index j, so the second remove and insert replace it with
                        // obj1.
                        m_selFieldsListBox.Items.RemoveAt(i);
                        m_selFieldsListBox.Items.Insert(i, obj2);
                        m_selFieldsListBox.Items.RemoveAt(j);
                        m_selFieldsListBox.Items.Insert(j, obj1);
                        break; 
                    }                       
                }		
            }	
        }

        /// <summary>
        /// Fills the selected list with the default property ids for the view type and the
        /// available list with every other definition.
        /// </summary>
        private void LoadDefaultProperties()
		{
            // Clear collections
            m_selFieldsListBox.Items.Clear();

            // determine persistent object
            IPersistentObject persistentObject = null;
            // The four file views use the file persistent object and the three item views use the
            // item persistent object.
            switch (m_type)
            {
                case "FileList":
                case "FileUses":
                case "FileWhereUsed":
                case "FileHistory":
                    persistentObject = new WebFilePersistentObject();
                    break;
                case "ItemList":
                case "ItemWhereUsed":
                case "ItemBOM":
                    persistentObject = new WebItemPersistentObject();
                    break;
                default:
                    break;
            }

            // write default values into used collections
            List<long> properties = persistentObject.LoadProperties(m_type);

            ListItem item = null;

            // The outer loop walks the default ids in order, so the selected list follows the
            // order LoadProperties returned; each id is checked against every definition.
            for (int i = 0; i < properties.Count; i++)
            {
                foreach (KeyValuePair<long, WebPropertyDefinition> keyValue
                    in m_tableAll)
                {
                    WebPropertyDefinition property = (WebPropertyDefinition)
                        keyValue.Value;

                    long propID = properties[i];

                    if (propID.ToString().ToLower() ==
                        property.Id.ToString().ToLower())
                    {
                        item = new ListItem(property.DisplayName, property.Id.ToString());
                        m_selFieldsListBox.Items.Add(item);
                    }
                }
            }

            m_allFieldsListBox.Items.Clear();
            foreach (KeyValuePair<long, WebPropertyDefinition> keyValue
                in m_tableAll)
            {
                WebPropertyDefinition property = (WebPropertyDefinition)
                    keyValue.Value;

                item = new ListItem(property.DisplayName, property.Id.ToString());
                // ListItem equality compares text and value, so a new item with the same display
                // name and id counts as already selected.
                if (!m_selFieldsListBox.Items.Contains(item))
                {
                    m_allFieldsListBox.Items.Add(item);
                }
            }
        }
		#endregion

		#region IBasePage Overrides
		/// <summary>
		/// Gives the base page the master page's breadcrumb provider.
		/// </summary>
		public override IBreadCrumbProvider BreadCrumbProvider
		{
			get
			{
				return this.Master.BreadCrumbProvider;
			}
		}
		#endregion

		#region IPrintPreviewConsumer Implementation
		/// <summary>
		/// Reports print preview as disabled for this page.
		/// </summary>
		bool IPrintPreviewConsumer.Enabled
		{
			get
			{
				return false;
			}
		}
		#endregion IPrintPreviewConsumer Implementation

        #region IBasePage recertification overrides

        /// <summary>
        /// Hides the base Profile with the context profile cast to DefaultProfile.
        /// </summary>
        protected new System.Web.Profile.DefaultProfile Profile
        {
            get
            {
                return (System.Web.Profile.DefaultProfile)this.Context.Profile;
            }
        }

        /// <summary>
        /// Hides the base ApplicationInstance with the context's application instance cast to the
        /// global_asax type.
        /// </summary>
        protected new ASP.global_asax ApplicationInstance
        {
            get
            {
                return (ASP.global_asax)this.Context.ApplicationInstance;
            }        
        }

        #endregion

        #region Master Page

        /// <summary>
        /// Exposes the master page as the application's Master type, which gives access to the
        /// breadcrumb, navigation bar and quick search.
        /// </summary>
        public Master Master
        {
            get { return (Master)base.Master; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// The view type from CurType, which selects the title, the definition set, the default
        /// properties and the configuration node that is saved.
        /// </summary>
        private string m_type = string.Empty;

        /// <summary>
        /// All property definitions for the current view type, keyed by id; empty for an unknown
        /// type.
        /// </summary>
        private Dictionary<long, WebPropertyDefinition> m_tableAll =
            new Dictionary<long, WebPropertyDefinition>();

        #endregion

	}
}
