/*
 * Shows the bill of materials of an item revision through an ItemTreeListGridControl. Page_Load
 * resolves the iteration id, looks up the item revision, and looks up the revision again by item
 * number and revision. If that revision has a different iteration, the page replaces itself with
 * that iteration's URL and stops. Otherwise it reads the view style ("vs") and reference
 * designator ("rd") values from the query. On the first request it turns them into flag options,
 * combo box entries and the grid's persistent object. The Go button and the checkbox both call
 * ReloadPage with a URL template holding {vsid} and {refd} placeholders.
 */
using System;
using System.Web;
using System.Web.UI.HtmlControls;

using Connectivity.Services.Item;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for ItemBOMControl.
    /// </summary>
    public class ItemBOMControl : BaseUserControl, IGridProviderFactory, IGridProvider
    {
        /// <summary>
        /// Flag options for the BOM view. They start as UNLOCKED, and FIRSTLEVEL or PARTLIST and
        /// REFDES are OR'ed in depending on the view and the checkbox.
        /// </summary>
        private BOMLinkAndRevisions.BOMViewEditOptions m_bomViewEditOptions = BOMLinkAndRevisions.BOMViewEditOptions.UNLOCKED;
        
        /// <summary>
        /// Query string keys for the iteration id, view style and reference designator flag.
        /// </summary>
        private const String cm_iterationId = "iterationid";
        private const String cm_viewStyle = "vs";
        private const String cm_refdes = "rd";

        /// <summary>
        /// Stays 0 when the query parameter is missing. The revision lookup then runs with 0.
        /// </summary>
        protected long m_itemIterationId;
        // By default this view does not deal with refdes
        private enum ViewTypes {MultiLevel,FirstLevel,PartList};
        /// <summary>
        /// 0 converts to MultiLevel, the first member, so MultiLevel is the default view.
        /// </summary>
        private ViewTypes m_viewTypes = 0;

        private ItemRevision m_itemRevision = null;

        protected System.Web.UI.WebControls.Label titleLabel;
        protected Janus.Web.GridEX.EditControls.ComboBox viewDropDownList;
        protected HtmlInputButton btnGo;
        protected HtmlInputCheckBox showRefDesignCheckBox;
        protected HtmlGenericControl showRefDesSpan;
        protected ItemTreeListGridControl m_bomGrid;

        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Both the redirect URL and the ReloadPage URL are built from this copy of the
                // current query.
                QueryString qs = new QueryString(Request.Url.Query);
                if(Request.QueryString[cm_iterationId] != null && String.Empty != Request.QueryString[cm_iterationId])
                {
                    m_itemIterationId = long.Parse(Request.QueryString[cm_iterationId]);
                }

                m_itemRevision = BasePage.ItemGateway.GetItemRevisionByItemIterationId(m_itemIterationId);

                //----- For the refresh from history row
                ItemRevision releasdRevision = BasePage.ItemGateway.GetItemByItemNumberAndRevisionNumber(m_itemRevision.ItemNumber, m_itemRevision.Revision);
                // If the revision found by number and revision has another iteration id, the page
                // reloads with that id. location.replace does not add a browser history entry, and
                // the return skips all further setup.
                if (releasdRevision.IterationID != m_itemIterationId)
                {
                    qs.Add(cm_iterationId, releasdRevision.IterationID.ToString());
                    // JavaScriptStringEncode escapes the URL so it can sit inside the
                    // single-quoted script string.
                    Page.Response.Write("<script>location.replace('" + HttpUtility.JavaScriptStringEncode(Request.Url.AbsolutePath + qs.ToString()) + "');</script>");
                    return;
                }

                string lblText = String.Format( BasePage.GetLocalizedString("IDS_ITEMBOM_LBLTITLE_TEXT"), m_itemRevision.ItemNumber);
                titleLabel.Text = lblText;
                this.Page.Title = lblText;

                btnGo.Value = BasePage.GetLocalizedString("IDS_ITEMSEARCH_GO_BTN_TEXT");

                string viewstyle = Request.QueryString[cm_viewStyle];
                string refdis = Request.QueryString[cm_refdes];

                if(refdis != null && String.Empty != refdis)
                {
                    // Boolean.Parse accepts "true" or "false" in any case. Other text throws into
                    // the catch below.
                    showRefDesignCheckBox.Checked = Boolean.Parse(refdis);
                }

                if(viewstyle != null && String.Empty != viewstyle)
                {
                    // Enum.Parse takes member names such as "PartList" and also numeric strings.
                    // Unknown names throw into the catch below.
                    m_viewTypes = (ViewTypes)Enum.Parse(typeof(ViewTypes), viewstyle);
                }

                // The order matters: InitializeOptions may uncheck the checkbox and hide its span,
                // and both later steps read those states.
                if (!IsPostBack)
                {
                    InitializeOptions();
                    InitializeViewDropDownList(m_viewTypes);
                    InitializeGrid();
                }    

                // Display the hyperlink of the drop down list and check box
                qs.Add(cm_viewStyle, "{vsid}");
                // Both onclick handlers receive the same URL containing these placeholder values.
                qs.Add(cm_refdes, "{refd}");
                string url = HttpUtility.JavaScriptStringEncode(Request.Url.AbsolutePath + qs.ToString());

                btnGo.Attributes.Add("onclick",String.Format("ReloadPage('{0}')",url));                
                showRefDesignCheckBox.Attributes.Add("onclick",String.Format("ReloadPage('{0}')",url));   
            }
            catch (Exception ex)
            {
                if (ex is ExplorerException)
                {
                    ExplorerException ee = ex as ExplorerException;
                    ee.RedirectToPage = ExplorerException.RedirectIndex.MasterPage;
                    ExplorerMessageBox.Show(ee);
                }
                else
                {
                    ExplorerMessageBox.Show(ex);
                }
            }
        }

        private void InitializeGrid()
        {
            try
            {
                // For MultiLevel the checkbox was already unchecked by InitializeOptions, so
                // REFDES is added only for the other views.
                if(showRefDesignCheckBox.Checked)
                    m_bomViewEditOptions = m_bomViewEditOptions | BOMLinkAndRevisions.BOMViewEditOptions.REFDES;
                    
                m_bomGrid.ItemIterationId = m_itemIterationId;

                WebItemPersistentObject persistentObject = new WebItemPersistentObject("ItemBOM");
                // The options reach the tree grid through this object, and ItemTreeListGridControl
                // passes them to its data generator.
                persistentObject.BOMViewEditOptions = m_bomViewEditOptions;

                m_bomGrid.PersistentObject = persistentObject;
            }
            catch (System.Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        #region UI Options

        /// <summary>
        /// Initialized the values of ComboBox ViewDropDownList
        /// ADT 9713
        /// </summary>
        private void InitializeViewDropDownList(ViewTypes selectedItemValueStr)
        {
            string firstLevelValueStr = BasePage.GetLocalizedString("IDS_ITEMBOM_FIRSTLEVEL_TEXT");
            string multiLevelValueStr = BasePage.GetLocalizedString("IDS_ITEMBOM_MULTILEVEL_TEXT");
            string partListValueStr = BasePage.GetLocalizedString("IDS_ITEMBOM_PARTLIST_TEXT");
            
            viewDropDownList.Items.Clear();

            // MultiLevel is listed only when reference designators are not shown. For a MultiLevel
            // request InitializeOptions has hidden the span, so the option is there to be
            // selected.
            if(!showRefDesSpan.Visible || !showRefDesignCheckBox.Checked)
                viewDropDownList.Items.Add(NewComboBoxItem(multiLevelValueStr, "TreeView_16.png", ViewTypes.MultiLevel));
            
            viewDropDownList.Items.Add(NewComboBoxItem(firstLevelValueStr, "FirstLevel_16.png", ViewTypes.FirstLevel));          
            viewDropDownList.Items.Add(NewComboBoxItem(partListValueStr, "ListView_16.png", ViewTypes.PartList));    

            foreach(Janus.Web.GridEX.EditControls.ComboBoxItem item in viewDropDownList.Items)
            {
                // Item values were stored as boxed ViewTypes, so this unboxing cast matches. If no
                // item matches, nothing is selected.
                if((ViewTypes)item.Value == selectedItemValueStr)
                {
                    viewDropDownList.SelectedItem = item;
                    break;
                }
            }
        }
        
        protected void InitializeOptions()
        {
            // MultiLevel returns early with the checkbox cleared and hidden and the options left
            // unchanged. The other views add their flag and then ask the server whether reference
            // designators exist.
            switch(m_viewTypes)
            {
                case ViewTypes.MultiLevel: // MultiLevel
                    showRefDesignCheckBox.Checked = false;
                    showRefDesSpan.Visible = false;
                    return; 
                case ViewTypes.FirstLevel: // FirstLevel
                    m_bomViewEditOptions = m_bomViewEditOptions | BOMLinkAndRevisions.BOMViewEditOptions.FIRSTLEVEL;
                    break;
                case ViewTypes.PartList: //PartList
                    m_bomViewEditOptions = m_bomViewEditOptions | BOMLinkAndRevisions.BOMViewEditOptions.PARTLIST;
                    break;    
            }

            //Initialize the checkbox options
            showRefDesSpan.Visible = RefDesAvailable(m_bomViewEditOptions);
        }

        private bool RefDesAvailable( BOMLinkAndRevisions.BOMViewEditOptions bomViewEditOptions)
        {
            // Fetches the revision's links under the given options. A null result counts as no
            // reference designators.
            BOMLinkAndRevisions links = BasePage.ItemGateway.GetAllLinkAndRevisions(m_itemRevision, bomViewEditOptions);
            if(links != null)
                return links.RefDesAvailable ;
            else
                return false;
        }

        private Janus.Web.GridEX.EditControls.ComboBoxItem NewComboBoxItem(string text, string imageName, object value)
        {
            Janus.Web.GridEX.EditControls.ComboBoxItem item = new Janus.Web.GridEX.EditControls.ComboBoxItem();
            item.Text = text;
            // Image file names are joined with the framework's image folder.
            item.Image = System.IO.Path.Combine(Framework.GenericUtil.GetImagePath(),imageName);
            item.Value	= value;	
            return item;
        }
        #endregion

        #region IGridProviderFactory Members
        public IGridProvider GetGridProvider()
        {
            return this;
        }
        #endregion

        #region Hide ASP.NET properties
        protected System.Web.Profile.DefaultProfile Profile
        {
            get  {return (System.Web.Profile.DefaultProfile)Context.Profile; }
        }
        protected ASP.global_asax ApplicationInstance
        {
            get  {return (ASP.global_asax)Context.ApplicationInstance; }
        }
        #endregion
    }
}
