/*
 * Builds and runs advanced searches over either files or items, then shows the matches in a grid
 * on the same page. The user picks a property, a comparison and a value; AddReplaceCondition turns
 * these into WebSearchCondition objects that are kept twice, as display text in a list box and as
 * a list in view state, in the same order so that one index means the same condition in both.
 * Page_Load chooses between the form and the results: a SearchText query value, a print view, or a
 * view-state flag set by ShowResultsGrid switches to the results, and the grids then obtain rows
 * through GetFiles or GetItems. The search type is resolved once per request from a hidden field
 * or the query string. For print preview, GetFormData serializes the conditions to XML and
 * DeserializeSearchConditions parses them back on the print-view request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Xml;

using Connectivity.Request.Foundation.Admin.TypeSystem;
using Connectivity.Services.CommonUtil;
using Connectivity.Services.Document;
using Connectivity.Services.Foundation;
using Connectivity.Services.Item;
using Connectivity.Services.Vaults;
using Connectivity.WebClient.Framework;
using Janus.Web.GridEX;
using Janus.Web.GridEX.EditControls.CalendarCombo;
using AFS = Connectivity.Request.Foundation.Currency.PropertyDefinition;
using SearchCondition = Connectivity.Services.Document.File.SearchCondition;

using static Connectivity.WebClient.Application.ResourceUtil;
using Connectivity.Web.UI.Controls;
using Connectivity.Request.Foundation.Currency;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Advanced search page for files and items.
    /// </summary> 
    public partial class AdvancedSearchForm : BasePage, IFileGridProvider, IItemGridProvider, IGridProvider, IGridProviderFactory, IPrintPreviewConsumer, IRequiresSessionState
    {
        #region Enumeration
        
        /// <summary>
        /// Uninitialized marks that the search type has not been worked out yet for this request;
        /// the SearchType getter resolves it on first read.
        /// </summary>
        protected enum SearchTypes
        {
            Uninitialized = 0,
            FileSearch = 1,
            ItemSearch = 2
        }

        #endregion

        #region Data members
        /// <summary>
        /// Used both as the view-state key for the List&lt;WebSearchCondition&gt; and as the
        /// form-field name for print preview data, which the result methods read back from
        /// Request.Form.
        /// </summary>
        private const string cm_vs_searchConditions = "SearchConditions";
        /// <summary>
        /// View-state key for a bool that ShowResultsGrid sets to true; once set, every later
        /// postback keeps showing the results instead of the form.
        /// </summary>
        private const string cm_showResult = "ShowResult";

        /// <summary>
        /// Item filter used for item searches; built lazily from the filter control in
        /// GetItemsSearchResults, or replaced when the filter control raises Filtering.
        /// </summary>
        private ItemRevisionFilter m_itemRevFilter = null;

        /// <summary>
        /// Working copy of the conditions, reloaded from view state at the start of each handler
        /// that uses it and written back after changes; its order must match the entries of
        /// m_conditionsListBox.
        /// </summary>
        private List<WebSearchCondition> m_searchConditions;

        /// <summary>
        /// Cached result of InitializeSearchType; read it through SearchType so it is resolved
        /// before use.
        /// </summary>
        private SearchTypes m_searchType = SearchTypes.Uninitialized;

        /// <summary>
        /// Reported to the print-preview engine through IPrintPreviewConsumer.Enabled; set only
        /// when results are shown outside the print view or after a search.
        /// </summary>
        private bool m_printPreviewEnabled = false;

        /// <summary>
        /// Placeholder shown as the first entry of the property and condition lists. It is built
        /// only when the form is shown; on result requests it stays empty.
        /// </summary>
        private string m_selectStr = string.Empty;

        //Manages the state of the grid.
        private GridState m_gridState;

        #endregion

        #region Event handlers

        /// <summary>
        /// Runs on every request and decides whether the page shows the condition form or the
        /// result grid; the postback event handlers run after it.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Grid state is set up first so the grid controls have it before they bind. This
                // reads SearchType, which throws when the chosen kind is disabled for the user;
                // the catch below reports it.
                SetGridsState();

                bool showResult = false;
                // On the first request the flag is absent, so showResult stays false.
                if (ViewState[cm_showResult] != null)
                    showResult = (bool)ViewState[cm_showResult];

                Title = GetLocalizedString("IDS_ADVANCESEARCH_TITLE");

                // The breadcrumb depends on whether this is a first load, a quick search, or a
                // postback that shows results or the form.
                ActivateBreadcrumbprovider(showResult);

                Master.QuickSearchVisibile = false;
                Master.NavigationBar.SetVisibleState(NavigationButtonIds.PlotMgrButtonId, false);

                // Results are shown for a quick search, for the print view, or when an earlier
                // search set the view-state flag. In the print view, preview is turned off so the
                // printed page does not offer print preview itself.
                if (QuickSearchText != null || Framework.GenericUtil.IsPrintView() || showResult)
                {
                    m_printPreviewEnabled = !Framework.GenericUtil.IsPrintView();
                    ShowResultsGrid();
                    if (SearchTypes.ItemSearch == SearchType)
                        SetItemGridControlState();
                    else
                        SetFileGridControlState();
                }
                else
                {
                    // Example: if the resource reads "Select", the placeholder becomes
                    // "--Select--".
                    m_selectStr = string.Format("--{0}--", GetLocalizedString("IDS_ADVANCEDSEARCH_SELECT"));

                    // Labels and lists are filled only on the first load; on postbacks the
                    // controls keep their items through view state, and refilling them would throw
                    // away the user's current selections.
                    if (!IsPostBack)
                    {
                        AdvancedSearchSetting();
                        InitializePropertyDropDownList();
                    }
                    // Evaluates the data-binding expressions on the page for the form view.
                    DataBind();
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including a disabled search type, is shown to the user instead of
                // ending the request with an error.
                ExplorerMessageBox.Show(ex);
            }
        }

        protected string QuickSearchText
        {
            // The page treats a null result as meaning that no quick search was requested, and
            // this null check separates quick search from advanced search throughout.
            get { return Server.UrlDecode(Request.QueryString["SearchText"]); }
        }

        /// <summary>
        /// Returns the current search type.
        /// </summary>
        protected SearchTypes SearchType
        {
            // Resolved on first read, so callers never see Uninitialized.
            get
            {
                // InitializeSearchType either sets a definite type or throws.
                if (m_searchType == SearchTypes.Uninitialized)
                    InitializeSearchType();

                return m_searchType;
            }
        }

        protected string ItemsOptionText
        {
            get { return GetLocalizedString("IDS_NAVIGATION_ITEMS"); }
        }

        protected string FilesOptionText
        {
            get { return GetLocalizedString("IDS_NAVIGATION_FILES"); }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The hidden field wins; only when it is empty is the "searchtype" query value used. The
        /// comparison ignores case, so "items" or "ITEMS" select item search, while anything else,
        /// including a missing value, selects file search. Either branch throws when that kind is
        /// not visible to the user.
        /// </summary>
        private void InitializeSearchType()
        {
            //The flow throught this page may be sometimes throught Quicksearch (in this case the hidden field is empty)
            //That's why we use page.Request.QueryString values.
            var searchTypeParam = searchType.Value == string.Empty ? Request.QueryString["searchtype"] : searchType.Value;
            // Writing the value back into the hidden field lets later postbacks keep the type even
            // when their URL no longer carries it.
            searchType.Value = searchTypeParam;

            // A null parameter falls through to the file branch.
            if (searchTypeParam != null && 0 == string.Compare(searchTypeParam, "items", true))
            {
                if (!IsItemsVisible)
                    throw new ExplorerException(Convert.ToInt32(SecurityExCode.ERR_ITEM_DISABLED));

                m_searchType = SearchTypes.ItemSearch;
            }
            else
            {
                if (!IsFilesVisible)
                    throw new ExplorerException(Convert.ToInt32(SecurityExCode.ERR_FILE_DISABLED));

                m_searchType = SearchTypes.FileSearch;
            }
        }

        /// <summary>
        /// Fills the form's localized captions for the current search type and shows the
        /// search-within row only when both kinds are available.
        /// </summary>
        private void AdvancedSearchSetting()
        {
            // The same cookie value is written when a search starts, so the form and a new search
            // begin from the same grid sort setting.
            FrameWorkGenericUtil.SetCookie("PSExplorer#GridSort", "False");

            // The title and the criteria description below differ only by search type.
            labelTitle.Text = SearchTypes.ItemSearch == SearchType ? GetLocalizedString("IDS_ADVANCEDSEARCH_ADVSEARCHFORITEM_TEXT") : GetLocalizedString("IDS_ADVANCEDSEARCH_ADVSEARCHFORFILE_TEXT");

            m_propertyLabel.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_PROPERTY_LABEL_TEXT");
            m_conditionLabel.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_CONDITION_LABEL_TEXT");
            m_valueLabel.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_VALUE_LABEL_TEXT");
            m_searchButton.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_SEARCH_BUTTON_TEXT");
            m_newSearchButton.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_NEWSEARCH_BUTTON_TEXT");

            m_descriptionLabel.Text = (SearchTypes.ItemSearch == SearchType ?
                GetLocalizedString("IDS_ADVANCEDSEARCH_ITEMCRITERIA_LABEL_TEXT") : GetLocalizedString("IDS_ADVANCEDSEARCH_FILECRITERIA_LABEL_TEXT"))
                ;

            m_addButton.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_ADD_BUTTON_TEXT");
            m_replaceButton.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_REPLACE_BUTTON_TEXT");
            m_removeButton.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_REMOVE_BUTTON_TEXT");

            //searchType dropdown list
            if ((IsItemsVisible && IsFilesVisible)) // if both visible, then show the 'search within' list
            {
                m_searchWithinLabel.Text = GetLocalizedString("IDS_ADVANCEDSEARCH_WITHIN_TEXT");
                searchTypeRow.Visible = true;
            }
        }

        /// <summary>
        /// Resets the property and condition lists to just the placeholder, adds each searchable
        /// property with its id as the item value, and puts the value area back to a disabled grey
        /// text box. ResetSearch also calls this.
        /// </summary>
        private void InitializePropertyDropDownList()
        {
            try
            {
                m_propertyDropDownList.Items.Clear();
                m_conditionDropDownList.Items.Clear();

                // The placeholder has only Text set; an ASP.NET ListItem with no Value reports its
                // Text as Value, which is why handlers detect "nothing chosen" by comparing
                // SelectedValue with m_selectStr. The same instance goes into both lists.
                ListItem selectItem = new ListItem();
                selectItem.Text = m_selectStr;

                m_propertyDropDownList.Items.Add(selectItem);
                m_conditionDropDownList.Items.Add(selectItem);

                PropertyDefinitionList pdl = GetPropertyDefinitions();
                // The order returned by SortProperties is the order the user sees.
                List<WebPropertyDefinition> sortedDefList = pdl.SortProperties();
                foreach (WebPropertyDefinition prop in sortedDefList)
                {
                    // Properties that are not searchable never reach the list, so a selected value
                    // is always a searchable property id.
                    if (prop.Searchable)
                    {
                        // The value is the property id as text; handlers convert it back with
                        // Convert.ToInt64 to look the definition up again.
                        selectItem = new ListItem(prop.DisplayName, prop.Id.ToString());
                        m_propertyDropDownList.Items.Add(selectItem);
                    }
                }

                // No property is chosen yet, so only a disabled text box is shown.
                m_valueTextBox.Visible = true;
                calendarComboDiv.Visible = false;
                numericEditBox.Visible = false;
                valueDropDownList.Visible = false;
                m_valueTextBox.Text = null;
                m_valueTextBox.Enabled = false;
                m_valueTextBox.BackColor = Color.LightGray;
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }

        }

        /// <summary>
        /// Picks item or file property definitions by SearchType. The handlers call this on each
        /// use rather than caching the list in a field.
        /// </summary>
        protected PropertyDefinitionList GetPropertyDefinitions() 
        {
            // Item properties for item search, file properties otherwise.
            if (SearchTypes.ItemSearch == SearchType)
                return ItemGateway.GetAllItemPropertyDefinitions();

            return FileGateway.GetAllFilePropertyDefinitions();
        }

        /// <summary>
        /// Reacts to a new property choice: rebuilds the condition list and value editor when the
        /// property's kind changes and refills the value drop-down for enumerated properties.
        /// </summary>
        protected void m_propertyDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                //Once the property is changed the add and replace buttons become disabled.
                m_replaceButton.Enabled = m_addButton.Enabled = false;

                // True when a real property is chosen; the placeholder's value equals its text, as
                // noted where the lists are filled.
                if (m_propertyDropDownList.SelectedValue != m_selectStr)
                {
                    PropertyDefinitionList pdl = GetPropertyDefinitions();
                    // Looks up the definition by the id stored as the item value.
                    WebPropertyDefinition propDef = pdl[Convert.ToInt64(m_propertyDropDownList.SelectedValue)];

                    // The kind is the data type name, or "list" when the property has enumerated
                    // values. Example: a Text property with three allowed values yields "list", so
                    // a value drop-down is used instead of the text box.
                    string newType = propDef.DataType.ToString();
                    if (propDef.ValueList != null && propDef.ValueList.Count > 0)
                        newType = "list";

                    // if the type is same as previous, don't update the UI
                    if (ViewState["selectedtype"] == null || ViewState["selectedtype"].ToString() != newType 
                            || m_conditionDropDownList.Items.Count <= 1)
                    {
                        // The UI is rebuilt when no kind was stored yet, the kind changed, or the
                        // condition list holds only the placeholder. Switching between two Numeric
                        // properties therefore keeps the selected condition and the typed value.
                        ViewState["selectedtype"] = newType;
                        HandleUIUpdatesByProperty(propDef);
                    }
                    else if(m_conditionDropDownList.SelectedValue != m_selectStr)
                    {
                        //Here we handle the scenario in which the user created a search condition and then changed the type of
                        //property to search by where the conditions lead to the same type that was selected before the change.
                        //The result is that the add button stays enabeled while the other buttons are set to the correct state.
                        m_addButton.Enabled = true;
                        // Same kind and a real condition still selected: the condition remains
                        // valid, so Add is re-enabled and Replace follows Remove, which is enabled
                        // only while conditions exist.
                        m_replaceButton.Enabled = m_addButton.Enabled && m_removeButton.Enabled;
                    }

                    // list
                    if (newType == "list")
                    {
                        // List properties always get their value drop-down refilled, even when the
                        // kind did not change, because two list properties have different allowed
                        // values.
                        valueDropDownList.Visible = true;
                        calendarComboDiv.Visible = false;
                        m_valueTextBox.Visible = false;
                        numericEditBox.Visible = false;

                        valueDropDownList.Items.Clear();
                        foreach (WebEnumeratedValue wev in propDef.ValueList)
                        {
                            ListItem valItem = new ListItem(wev.Display, wev.Value.ToString());
                            valueDropDownList.Items.Add(valItem);
                        }
                    }
                }
                else
                {
                    // Placeholder chosen: fall back to the disabled grey text box.
                    m_valueTextBox.Visible = true;
                    m_valueTextBox.Enabled = false;
                    m_valueTextBox.BackColor = Color.LightGray;
                    calendarComboDiv.Visible = false;
                    numericEditBox.Visible = false;
                    valueDropDownList.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // Errors such as a failed lookup are shown rather than thrown.
                ExplorerMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Removes the selected condition from both the list box and the view-state list, then
        /// enables Remove, Replace and Search only while conditions remain.
        /// </summary>
        protected void m_removeButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                // Nothing selected means nothing to remove.
                if (m_conditionsListBox.SelectedIndex == -1)
                    return;

                // The list is reloaded because fields do not survive between requests.
                m_searchConditions = (List<WebSearchCondition>) ViewState[cm_vs_searchConditions];
                // For each selected entry the list-box item at SelectedIndex and the condition at
                // the loop index are removed, and the index is stepped back so the entry that
                // moved into that slot is checked as well.
                for (int index = 0; index < m_conditionsListBox.Items.Count; index++)
                {
                    if (m_conditionsListBox.Items[index].Selected)
                    {
                        m_conditionsListBox.Items.RemoveAt(m_conditionsListBox.SelectedIndex);
                        if (m_searchConditions != null)
                            m_searchConditions.RemoveAt(index);

                        index--;
                    }
                }

                // Stores the shortened list so later requests see the removal.
                ViewState[cm_vs_searchConditions] = m_searchConditions;

                // Example: removing the only condition leaves a count of zero and disables all
                // three buttons.
                m_removeButton.Enabled = m_replaceButton.Enabled = m_searchButton.Enabled = 
                    m_searchConditions.Count > 0;
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Starts an advanced search: requires at least one condition, switches to the result
        /// breadcrumb and grid, then prepares and refreshes the grid for the current type.
        /// </summary>
        protected void m_searchButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                //quit if valuelist is empty
                if (m_conditionsListBox.Items.Count <= 0)
                {
                    // With no conditions a message is shown and the form stays.
                    ExplorerMessageBox.ShowDialog(GetLocalizedString("IDS_ADVANCEDSEARCH_SELECTEMPTY"), true);
                    return;
                }

                // Marks the breadcrumb trail as being on the advanced search results.
                Master.BreadCrumbProvider.Activate(BreadCrumbLabels.SearchResult.Level, BreadCrumbLabels.SearchResult.Id, GetLocalizedString("IDS_BC_ADVSEARCHRESULTS"), 0);
                
                // Results are on screen now, so print preview becomes available.
                m_printPreviewEnabled = true;
                FrameWorkGenericUtil.SetCookie("PSExplorer#GridSort", "False");

                // Hides the form and sets the view-state flag, so later postbacks such as sorting
                // stay on the results.
                ShowResultsGrid();
                
                if (SearchTypes.ItemSearch == SearchType)
                {   
                    SetItemGridControlState();
                    m_itemGridControl.RefreshData();
                }
                else
                {
                    SetFileGridControlState();
                    m_fileGridControl.RefreshData();
                }
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        // event handler for Condition dropdownlist change ... updates the UI accordingly
        protected void m_conditionDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Reacts to a new comparison choice: enables Add, enables Replace only when Remove is
            // enabled, and for non-list properties switches the value editor to what the
            // comparison needs.
            try
            {
                //once the condition changes, the add button becomes disabled.
                m_replaceButton.Enabled = m_addButton.Enabled = false;

                // The placeholder was added with the same text as its value, so this detects a
                // real comparison.
                if (m_conditionDropDownList.SelectedValue != m_selectStr)
                {
                    //Once the condition is changed the add button is enabled
                    m_addButton.Enabled = true;

                    //If the remove button is enabled then the replace button is enabled too.
                    m_replaceButton.Enabled = m_addButton.Enabled && m_removeButton.Enabled;

                    // List properties keep their value drop-down whatever comparison is chosen.
                    if ((ViewState["selectedtype"] as string) != "list")
                    {
                        PropertyDefinitionList pdl = GetPropertyDefinitions();
                        WebPropertyDefinition propDef = null;
                        // TryGetValue leaves propDef null when the id is not found.
                        pdl.TryGetValue(Convert.ToInt64(m_propertyDropDownList.SelectedValue), out propDef);

                        ArrayList compares = GetSearchCompares(propDef);

                        // Entry 0 of the condition list is the placeholder, so entry n matches
                        // compares[n - 1]; this holds because HandleUIUpdatesByProperty filled the
                        // list from the same GetSearchCompares order. Example: for a Numeric
                        // property, entry 1 maps to EqualTo.
                        WebSearchComparer comparer = compares[m_conditionDropDownList.SelectedIndex - 1] as WebSearchComparer;
                        // A null value leaves the editor empty for a new comparison.
                        UpdateValueFieldByCondition(comparer, null);
                    }

                }
                else
                {
                    // Placeholder chosen: no value can be entered.
                    m_valueTextBox.Enabled = false;
                    m_valueTextBox.BackColor = Color.LightGray;

                    calendarCombo.Enabled = false;
                    calendarCombo.BackColor = Color.LightGray;
                }
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Loads the clicked condition back into the editor: selects its property, sets up the
        /// editor for that property's kind, selects its comparison and restores its value. It
        /// relies on the list box and the view-state list being in the same order.
        /// </summary>
        protected void m_conditionsListBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            m_searchConditions = (List<WebSearchCondition>)ViewState[cm_vs_searchConditions];
            // The list-box index is used directly as the index into the condition list.
            WebSearchCondition searchCondition = m_searchConditions[m_conditionsListBox.SelectedIndex];

            // restore property dropdown
            for (int i = 0; i < m_propertyDropDownList.Items.Count; i++)
            {
                // Property list values are ids as text, so the stored property id is matched as a
                // string.
                string tmp = m_propertyDropDownList.Items[i].Value;
                long tmp2 = searchCondition.Property.Id;
                if (tmp == tmp2.ToString())
                    m_propertyDropDownList.SelectedIndex = i;
            }
 
            // restore type first
            PropertyDefinitionList pdl = GetPropertyDefinitions();
            // Looked up again after the property list selection was restored above.
            WebPropertyDefinition propDef = pdl[Convert.ToInt64(m_propertyDropDownList.SelectedValue)];
            string newType = propDef.DataType.ToString();
            if (propDef.ValueList != null && propDef.ValueList.Count > 0)
                newType = "list";

            // if the type is same as previous, don't update the UI
            if (ViewState["selectedtype"] == null || ViewState["selectedtype"].ToString() != newType)
            {
                // Unlike the property handler, this rebuilds only when the kind changed, so an
                // unchanged kind keeps the current condition entries.
                ViewState["selectedtype"] = newType;
                HandleUIUpdatesByProperty(propDef);
            }

            if (newType == "list")
            {
                // List properties: show the drop-down and select the stored value.
                valueDropDownList.Visible = true;
                calendarComboDiv.Visible = false;
                m_valueTextBox.Visible = false;
                numericEditBox.Visible = false;

                valueDropDownList.Items.Clear();
                foreach (WebEnumeratedValue wev in propDef.ValueList)
                {
                    ListItem valItem = new ListItem(wev.Display, wev.Value.ToString());
                    valueDropDownList.Items.Add(valItem);
                    // The stored value is the item Value string, as AddReplaceCondition stores it
                    // for list properties.
                    if (wev.Value.ToString() == searchCondition.Value)
                        valItem.Selected = true;
                }
            }


            // restore condition
            for (int i = 0; i < m_conditionDropDownList.Items.Count; i++)
            {
                // Condition list values are comparer codes as text, set in
                // HandleUIUpdatesByProperty, so the stored comparer is matched by its code.
                if (m_conditionDropDownList.Items[i].Value == searchCondition.Type.Code.ToString())
                    m_conditionDropDownList.SelectedIndex = i;
            }

            // List values were restored above; other kinds restore through the editor chosen by
            // the comparer.
            if (newType != "list")
                // restore value 
                UpdateValueFieldByCondition(searchCondition.Type, searchCondition.Value);

        }

        //adds a search condition to the list in the selections.
        protected void m_addButton_Click(object sender, System.EventArgs e)
        {
            // Adds the current property, comparison and value as a new condition at the end.
            AddReplaceCondition(false);
        }

        //Replaces a condition in the selections.
        protected void m_replaceButton_Click(object sender, System.EventArgs e)
        {
            // Replace needs a selected condition to overwrite.
            if (m_conditionsListBox.SelectedIndex == -1)
                return;

            AddReplaceCondition(true);
        }

        //resets the search selections when the File/Item options are changed.
        protected void m_typeDropDownList_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Changing between files and items discards all conditions, since property ids differ
            // between the two kinds.
            ResetSearch();
        }


        protected void m_newSearchButton_Click(object sender, System.EventArgs e)
        {
            // Clears the conditions and returns the form to its initial state.
            ResetSearch();
        }

        /// <summary>
        /// Chooses the value editor for a comparer in four groups: comparisons without an operand
        /// disable input, counts and numeric comparisons use the numeric box, date comparisons use
        /// the calendar, and all others use the text box. value fills the editor when a stored
        /// condition is restored and is null after a fresh comparison choice.
        /// </summary>
        private void UpdateValueFieldByCondition(WebSearchComparer searchComparer, string value)
        {
            
            // These comparisons carry no operand: blank checks, yes/no, and fixed periods such as
            // Today or LastMonth.
            if (searchComparer.Code == SearchConditionType.IsBlankOperator ||
                 searchComparer.Code == SearchConditionType.IsNotBlankOperator ||
                 searchComparer.Code == SearchConditionType.IsTrue ||
                 searchComparer.Code == SearchConditionType.IsFalse ||
                 searchComparer.Code == SearchConditionType.Yesterday ||
                 searchComparer.Code == SearchConditionType.Today ||
                 searchComparer.Code == SearchConditionType.ThisWeek ||
                 searchComparer.Code == SearchConditionType.LastWeek ||
                 searchComparer.Code == SearchConditionType.ThisMonth ||
                 searchComparer.Code == SearchConditionType.LastMonth)
            {
                // The text box and calendar are disabled, which AddReplaceCondition reads as
                // "build the condition without a value".
                m_valueTextBox.Text = null;
                m_valueTextBox.Enabled = false;
                m_valueTextBox.BackColor = Color.LightGray;

                numericEditBox.Enabled = false;
                numericEditBox.BackColor = Color.LightGray;

                valueDropDownList.Visible = false;

                calendarCombo.Enabled = false;
                calendarCombo.BackColor = Color.LightGray;
            }
            else if (searchComparer.Code == SearchConditionType.InLastWeeks ||
                      searchComparer.Code == SearchConditionType.InLastDays ||
                      searchComparer.Code == SearchConditionType.EqualTo ||
                      searchComparer.Code == SearchConditionType.GreaterThan ||
                      searchComparer.Code == SearchConditionType.GreaterThanOrEqualTo ||
                      searchComparer.Code == SearchConditionType.LessThan ||
                      searchComparer.Code == SearchConditionType.LessThanOrEqualTo ||
                      searchComparer.Code == SearchConditionType.NotEqualTo)
            {
                // InLastDays and InLastWeeks belong to Timestamp properties but take a number, so
                // they share the numeric box with the numeric comparisons. Example: "in last 3
                // days" stores "3".
                m_valueTextBox.Visible = false;
                numericEditBox.Visible = true;
                numericEditBox.Enabled = true;
                valueDropDownList.Visible = false;
                calendarComboDiv.Visible = false;

                // A restored condition puts its stored number back; a fresh choice passes null.
                numericEditBox.SetText(value);
            }
            else if (searchComparer.Code == SearchConditionType.OnOrBeforeDate ||
                        searchComparer.Code == SearchConditionType.BeforeDate  ||
                        searchComparer.Code == SearchConditionType.OnOrAfterDate   ||
                        searchComparer.Code == SearchConditionType.AfterDate  ||
                        searchComparer.Code == SearchConditionType.OnDate)
            {
                // Date comparisons show the calendar enabled.
                m_valueTextBox.Visible = false;
                calendarComboDiv.Visible = true;
                calendarCombo.Enabled = true;
                numericEditBox.Visible = false;
                valueDropDownList.Visible = false;

                // The stored value came from ToShortDateString in AddReplaceCondition; both that
                // call and DateTime.Parse use the current culture. With no value the calendar
                // keeps its previous date, such as the Today default set for Timestamp properties.
                if (value != null)
                {
                    calendarCombo.Value = DateTime.Parse(value);
                }
            }
            else
            {
                // Text comparisons: enable the text box and put any stored text back. The calendar
                // is enabled too, though it stays hidden for Text properties.
                m_valueTextBox.Enabled = true;
                m_valueTextBox.BackColor = Color.White;

                calendarCombo.Enabled = true;
                calendarCombo.BackColor = Color.White;

                m_valueTextBox.Text = value;
            }
        }

        /// <summary>
        /// Builds a WebSearchCondition from the selected property, the selected comparison and the
        /// visible value editor, checks it with IsLegal, rejects a duplicate display text, and then
        /// either appends it or puts it in place of the selected entry. The list box and the
        /// view-state list are changed together so their order stays the same.
        /// </summary>
        private void AddReplaceCondition(bool isReplace)
        {
            try
            {
                // check for exceptional cases
                if (m_propertyDropDownList.SelectedValue == string.Empty
                    || m_conditionDropDownList.SelectedIndex < 1)
                    return;

                // The definition is looked up again from the id held in the property list.
                PropertyDefinitionList pdl = GetPropertyDefinitions();
                WebPropertyDefinition propDef = null;
                pdl.TryGetValue(Convert.ToInt64(m_propertyDropDownList.SelectedItem.Value), out propDef);

                ArrayList compares = GetSearchCompares(propDef);
                // Same placeholder offset as in the condition handler: entry n maps to compares[n
                // - 1].
                WebSearchComparer comparer = compares[m_conditionDropDownList.SelectedIndex - 1] as WebSearchComparer;

                // An unknown property or comparer adds nothing.
                if (propDef == null || comparer == null)
                    return;

                // get the value
                WebSearchCondition sc;

                // A visible but disabled text box or calendar means the comparison takes no
                // operand, so the condition is built without a value. Example: IsBlankOperator on
                // a Text property.
                if ((m_valueTextBox.Visible && !m_valueTextBox.Enabled) ||
                    (calendarComboDiv.Visible && !calendarCombo.Enabled) 
                    )
                {
                    sc = new WebSearchCondition(propDef, comparer);
                }
                else
                {
                    
                    // The value comes from whichever editor is active, checked in this order.
                    string valueString = string.Empty;

                    // Dates are stored as a short date string in the current culture.
                    if (calendarComboDiv.Visible && calendarCombo.Enabled)
                            valueString = calendarCombo.Value.ToShortDateString();
                    else if (numericEditBox.Visible && numericEditBox.Enabled)
                    {
                        // The value is parsed as decimal and printed back, which normalises the text
                        // both in the condition and in the box. For example, "3.50" becomes "3.5".
                        // Non-numeric text throws here and is reported by the catch block.
                        valueString = decimal.Parse(numericEditBox.Value.ToString(), NumberStyles.Float | NumberStyles.AllowThousands).ToString("0.############################");
                        numericEditBox.SetText(valueString);
                    }
                    else if (valueDropDownList.Visible)
                        valueString = valueDropDownList.SelectedItem.Value;
                    else
                    {
                        // The text is taken and the box is cleared for the next entry.
                        valueString = m_valueTextBox.Text;
                        m_valueTextBox.Text = null;
                    }

                    // Conditions with a value go through the three-argument constructor.
                    sc = new WebSearchCondition(propDef, comparer, valueString);
                }

                // if value is legal, add it to the list
                if (sc.IsLegal())
                {
                    // A legal condition is about to be added, so Remove, Replace and Search are
                    // enabled.
                    m_removeButton.Enabled = true;
                    m_replaceButton.Enabled = true;
                    m_searchButton.Enabled = true;

                    string displayString = string.Empty;
                    // List properties show the chosen item's display text instead of the stored
                    // value, through the searchConditionFormat1 resource with property, comparer
                    // and display text as its arguments.
                    if (propDef.ValueList != null && propDef.ValueList.Count > 0)
                    {
                        displayString = string.Format(ResourceUtility.GetString("searchConditionFormat1"),
                            propDef.ToString(), comparer.ToString(), valueDropDownList.SelectedItem.Text);
                    }
                    else
                    {
                        displayString = sc.ToString();
                    }

                    // Duplicates are detected by display text: a condition whose text matches an
                    // existing entry is refused with a message.
                    if (!m_conditionsListBox.Items.Contains(ListItem.FromString(displayString)))
                    {
                        // May be null when no condition has been added yet.
                        m_searchConditions = (List<WebSearchCondition>)ViewState[cm_vs_searchConditions];

                        if (isReplace)
                        {
                            // The position is taken before removal; the loop runs from the end so
                            // removals do not shift indexes that are still to be visited.
                            int selectedIndex = m_conditionsListBox.SelectedIndex;
                            //The data that was selcted is removed from the list.
                            for (int index = m_conditionsListBox.Items.Count - 1; index >= 0; index--)
                            {
                                if (m_conditionsListBox.Items[index].Selected)
                                {
                                    m_conditionsListBox.Items.RemoveAt(index);
                                    m_searchConditions.RemoveAt(index);
                                }
                            }

                            //The replacing data is added to the position of the old data
                            m_conditionsListBox.Items.Insert(selectedIndex, displayString);
                            // The new condition goes in at the old position, in both the list box
                            // and the list.
                            m_searchConditions.Insert(selectedIndex, sc);
                        }
                        else
                        {
                        m_conditionsListBox.Items.Add(displayString);
                        // First condition of the search: the view state had no list yet.
                        if (m_searchConditions == null)
                            m_searchConditions = new List<WebSearchCondition>();

                        m_searchConditions.Add(sc);
                        }

                        // Storing the list keeps it for the next request, where the handlers
                        // reload it.
                        ViewState[cm_vs_searchConditions] = m_searchConditions;
                    }
                    else
                        ExplorerMessageBox.ShowDialog(GetLocalizedString("IDS_ADVANCEDSEARCH_ALLREADYEXIST"), true);
                }
                else
                    ExplorerMessageBox.ShowDialog(GetLocalizedString("IDS_ADVANCEDSEARCH_NOTVALIDVALUE"), true);
            }
            catch (Exception ex)
            {
                // Parse failures, such as non-numeric text in the numeric box, end up here as a
                // message.
                ExplorerMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Sets up the value editor for a property's data type and refills the condition list from
        /// GetSearchCompares, with the placeholder inserted at index 0. Timestamp shows a disabled
        /// calendar set to today, Numeric an enabled empty numeric box, and every other type a
        /// disabled text box until a comparison enables it.
        /// </summary>
        private void HandleUIUpdatesByProperty(WebPropertyDefinition prop)
        {
            switch (prop.DataType)
            {
                // The calendar stays disabled until a date comparison enables it.
                case AFS.EDataType.Timestamp:// DateTime
                    m_valueTextBox.Visible = false;
                    valueDropDownList.Visible = false;
                    numericEditBox.Visible = false;

                    calendarComboDiv.Visible = true;
                    calendarCombo.Enabled = false;
                    calendarCombo.BackColor = Color.LightGray;
                    calendarCombo.Value = DateTime.Today;
                    
                    break;
               
                // The numeric box is enabled immediately, unlike the text box and calendar.
                case AFS.EDataType.Numeric:// Numerical
                    calendarComboDiv.Visible = false;
                    m_valueTextBox.Visible = false;
                    valueDropDownList.Visible = false;

                    numericEditBox.Visible = true;
                    numericEditBox.Enabled = true;

                    // Thirty decimal digits keeps the box from rounding what the user types before
                    // it is parsed.
                    numericEditBox.DecimalDigits = 30;
                    // Clears any number left from a previous property.
                    numericEditBox.SetText(string.Empty);
                    break;

                // YesNo, Image and any other type share the text box path.
                case AFS.EDataType.Text:// Text
                default:
                    m_valueTextBox.Visible = true;
                    calendarComboDiv.Visible = false;

                    m_valueTextBox.Enabled = false;
                    m_valueTextBox.BackColor = Color.LightGray;

                    valueDropDownList.Visible = false;
                    numericEditBox.Visible = false;
                    break;
            }

            // The old comparisons are dropped before the new ones are added.
            m_conditionDropDownList.Items.Clear();

            ArrayList compares = GetSearchCompares(prop);

            foreach (WebSearchComparer searchComp in compares)
            {
                // Item values are comparer codes as text, which the condition-list restore code
                // matches against.
                ListItem item = new ListItem(searchComp.ToString(), searchComp.Code.ToString());
                m_conditionDropDownList.Items.Add(item);
            }

            ListItem selectItem = new ListItem();
            selectItem.Text = m_selectStr;
            // Inserted after the comparisons so that entry n corresponds to compares[n - 1].
            m_conditionDropDownList.Items.Insert(0, selectItem);

            m_valueTextBox.Text = null;
        }

        /// <summary>
        /// Returns the comparisons offered for a property, in the order the condition list shows
        /// them. A property with enumerated values gets only the two value-list comparisons
        /// whatever its data type; any data type not named in the switch gets an empty list,
        /// leaving only the placeholder.
        /// </summary>
        private ArrayList GetSearchCompares(WebPropertyDefinition propDef)
        {
            SearchComparerList list = WebSearchParameters.AvailableComparisons;
            ArrayList compares = new ArrayList();
            if (propDef.ValueList != null && propDef.ValueList.Count > 0)
            {
                // Enumerated properties are limited to matching against the allowed values.
                compares.Add(list.Find(SearchConditionType.ValueHasAnyOfFollowingValues));
                compares.Add(list.Find(SearchConditionType.ValueEqualsOnlyFollowingValues));
                return compares;
            }
            else
            {
                // Changing the order here changes the entry-to-comparer mapping used by the
                // handlers, which stays consistent because all of them call this method.
                switch (propDef.DataType)
                {
                    case AFS.EDataType.Numeric:
                        //Add comparers.
                        compares.Add(list.Find(SearchConditionType.EqualTo));
                        compares.Add(list.Find(SearchConditionType.LessThanOrEqualTo));
                        compares.Add(list.Find(SearchConditionType.LessThan));
                        compares.Add(list.Find(SearchConditionType.GreaterThanOrEqualTo));
                        compares.Add(list.Find(SearchConditionType.GreaterThan));
                        compares.Add(list.Find(SearchConditionType.NotEqualTo));                        
                        break;
                    case AFS.EDataType.YesNo:
                        //Add comparers.
                        compares.Add(list.Find(SearchConditionType.IsTrue));
                        compares.Add(list.Find(SearchConditionType.IsFalse));
                        compares.Add(list.Find(SearchConditionType.IsBlankOperator));
                        compares.Add(list.Find(SearchConditionType.IsNotBlankOperator));
                        break;
                    case AFS.EDataType.Timestamp:
                        //Add comparers.
                        compares.Add(list.Find(SearchConditionType.OnDate));                        
                        compares.Add(list.Find(SearchConditionType.BeforeDate));
                        compares.Add(list.Find(SearchConditionType.OnOrBeforeDate));
                        compares.Add(list.Find(SearchConditionType.AfterDate));
                        compares.Add(list.Find(SearchConditionType.OnOrAfterDate));
                        compares.Add(list.Find(SearchConditionType.Today));
                        compares.Add(list.Find(SearchConditionType.Yesterday));
                        compares.Add(list.Find(SearchConditionType.ThisWeek));
                        compares.Add(list.Find(SearchConditionType.InLastDays));
                        compares.Add(list.Find(SearchConditionType.InLastWeeks));
                        compares.Add(list.Find(SearchConditionType.LastWeek));
                        compares.Add(list.Find(SearchConditionType.ThisMonth));
                        compares.Add(list.Find(SearchConditionType.LastMonth));
                        break;
                    case AFS.EDataType.Image:
                        //Add comparers.
                        compares.Add(list.Find(SearchConditionType.IsBlankOperator));
                        compares.Add(list.Find(SearchConditionType.IsNotBlankOperator));
                        break;
                    // Text also offers comparisons over several values (any, all, none).
                    case AFS.EDataType.Text:
                        //Add comparers.
                        compares.Add(list.Find(SearchConditionType.Contains));
                        compares.Add(list.Find(SearchConditionType.DoesNotContain));
                        compares.Add(list.Find(SearchConditionType.IsBlankOperator));
                        compares.Add(list.Find(SearchConditionType.IsNotBlankOperator));
                        compares.Add(list.Find(SearchConditionType.ValueHasAnyOfFollowingValues));
                        compares.Add(list.Find(SearchConditionType.ValueHasAllOfFollowingValues));
                        compares.Add(list.Find(SearchConditionType.ValueHasNoneOfFollowingValues));
                        break;
                }
            }

            return compares;
        }

        /// <summary>
        /// Refills the property list, empties the conditions in view state and the list box, and
        /// disables every action button. The stored list object is cleared in place, or stays null
        /// when nothing had been added.
        /// </summary>
        private void ResetSearch()
        {
            // This also resets the value editor and has its own error handling.
            InitializePropertyDropDownList();

            try
            {
                m_searchConditions = (List<WebSearchCondition>)ViewState[cm_vs_searchConditions];
                
                if (m_searchConditions != null)
                    m_searchConditions.Clear();

                ViewState[cm_vs_searchConditions] = m_searchConditions;

                m_conditionsListBox.Items.Clear();

                m_searchButton.Enabled = false;
                m_removeButton.Enabled = false;
                m_addButton.Enabled = false;
                m_replaceButton.Enabled = false;
            }
            catch (Exception ex)
            {
                ExplorerMessageBox.Show(ex);
            }
        }

        /// <summary>
        /// Item results come from one of three sources: a print view without quick search parses
        /// conditions posted in the form; a quick search passes its text with no conditions;
        /// otherwise the conditions in view state are used.
        /// </summary>
        private List<ItemRevision> GetItemsSearchResults()
        {
            if (m_itemRevFilter == null)
            {
                // Without a Filtering event the filter comes from the filter control's current
                // settings.
                m_itemRevFilter = m_itemFilterControl.InitializeItemFilter();
            }

            if (QuickSearchText == null && Framework.GenericUtil.IsPrintView())
            {
                List<WebSearchCondition> searchConditionsPrintView = null;

                // The print page posts the serialized conditions under the same name used in
                // GetFormData.
                string serSearchConditions = Request.Form[cm_vs_searchConditions];

                searchConditionsPrintView = DeserializeSearchConditions(serSearchConditions);

                return m_itemRevFilter.GetItemBySearchConditions(
                    searchConditionsPrintView,
                    IsEffectiveOnly,
                    IsReleasedOnly,
                    null);
            }

            // Quick search passes null conditions; advanced search passes no search text.
            return m_itemRevFilter.GetItemBySearchConditions(
                    QuickSearchText == null ? (List<WebSearchCondition>)ViewState[cm_vs_searchConditions] : null,
                    IsEffectiveOnly,
                    IsReleasedOnly,
                    QuickSearchText);


        }

        /// <summary>
        /// File results: builds an optional sort from a cookie, takes the root folder from the
        /// query string, and then runs a print-view, quick or advanced search.
        /// </summary>
        private ArrayList GetFilesSearchResults()
        {
            ArrayList arFiles = null;

            List<PropertySortDefinition> oSorts = new List<PropertySortDefinition>();
            Framework.GenericUtil oGenericUtil = new Framework.GenericUtil();
            string strSortField = oGenericUtil.GetCookie("PSE#FileSearch#Sort", string.Empty);

          if (strSortField != null && string.Empty != strSortField)
          {
                // The cookie holds a property id, '|', and a direction. Example: "42|Ascending"
                // sorts by property 42 ascending; any direction other than "Ascending" (case
                // ignored) sorts descending. An index above zero requires a non-empty id, and
                // long.Parse throws on a non-numeric one.
                int i = strSortField.IndexOf("|");

                if (i > 0)
                {
                  bool blnAscending = (0 == string.Compare(strSortField.Substring(i + 1), "Ascending", true)) ? true : false;
                  WebPropertyDefinition propdef = null;
                  FileGateway.GetAllFilePropertyDefinitions().TryGetValue(long.Parse(strSortField.Substring(0, i)), out propdef);

                    // An id not among the file properties gives no sort.
                    if (propdef != null)
                    {
                        // The sort needs a service property definition built from the web
                        // definition's id, names and data type.
                        AFS pdTemp = new AFS(propdef.Id, null, propdef.Name, propdef.DisplayName, propdef.DataType);

                        oSorts.Add((new PropertySortDefinition(pdTemp, blnAscending)));
                    }
                }
            }

            // Root folder 1 is used when no folderid is given; when folderid is present but not a
            // number, TryParse sets the value to 0 instead.
            long lngRootFolderID = 1;

            if (Request.QueryString["folderid"] != null)
                long.TryParse(Request.QueryString["folderid"], out lngRootFolderID);

            // Print view without quick search: rebuild the conditions from the posted XML.
            if (QuickSearchText == null && Framework.GenericUtil.IsPrintView())
            {
                List<WebSearchCondition> searchConditionsPrintView = null;

                string serSearchConditions = Request.Form[cm_vs_searchConditions];

                searchConditionsPrintView = DeserializeSearchConditions(serSearchConditions);

                ArrayList arSearchConditions = new ArrayList();

                // Each web condition can produce several service conditions, hence AddRange.
                for (int i = 0; i < searchConditionsPrintView.Count; i++)
                {
                    arSearchConditions.AddRange(searchConditionsPrintView[i].ConvertToServiceFileState());
                }

                // Released-only adds one more condition to the set.
                if (IsReleasedFileOnly)
                {
                    arSearchConditions.Add(FileUtil.CreateReleasedCondition());
                }

                    // The print view searches without restricting to latest versions.
                    arFiles = FileGateway.GetFileVersionsByPropertySearchConditions(lngRootFolderID, (SearchCondition[])arSearchConditions.ToArray(typeof(SearchCondition)), false, oSorts);

                return arFiles;
            }

            string quickSearchText = QuickSearchText;
            if (quickSearchText != null)
            // if quicksearch string is specified
            {
                bool isContentSearch = false;
                // A quick search may be run as a content search, reported through the ref flag.
                arFiles = FileUtil.GetLatestFileVersionsByQuickSearch(FileGateway, lngRootFolderID,
                    QuickSearchText, oSorts, IsReleasedFileOnly, ref isContentSearch);

                if (isContentSearch)
                {
                    // The user is told the results came from a content search.
                    infoDiv.Visible = true;
                    infoLabel.Text = GetLocalizedString("IDS_CONTENTSEARCH_INFO_LABEL");
                }
            }
            // else if file advsearch
            else
            {
                // Advanced search: conditions come from view state.
                WebSearchParameters searchParams = GetSearchParameters();
                ArrayList arSearchConditions = new ArrayList();

                for (int i = 0; i < searchParams.SearchConditions.Length; i++)
                {
                    arSearchConditions.AddRange(searchParams.SearchConditions[i].ConvertToServiceFileState());
                }

                if (IsReleasedFileOnly)
                {
                    arSearchConditions.Add(FileUtil.CreateReleasedCondition());
                }

                    // LatestOnly comes from GetSearchParameters, which sets it to false.
                    arFiles = FileGateway.GetFileVersionsByPropertySearchConditions(lngRootFolderID, (SearchCondition[])arSearchConditions.ToArray(typeof(SearchCondition)), searchParams.LatestOnly, oSorts);
            }

            return arFiles;
        }

        /// <summary>
        /// Wraps the view-state conditions in a WebSearchParameters; when none are stored,
        /// Conditions is left as the constructor set it.
        /// </summary>
        private WebSearchParameters GetSearchParameters()
        {
            WebSearchParameters parameters = new WebSearchParameters();

            m_searchConditions = (List<WebSearchCondition>) ViewState[cm_vs_searchConditions];
            if (m_searchConditions != null)
            {
                parameters.Conditions = m_searchConditions;
            }

            parameters.LatestOnly = false;

            return parameters;
        }

        /// <summary>
        /// Switches the page to results: hides the form with CSS rather than Visible, so its
        /// controls are still rendered, shows quick search on the matching field, and sets the
        /// view-state flag that Page_Load checks.
        /// </summary>
        private void ShowResultsGrid()
        {
            // set visibility of advanced controls
            advSearchDiv.Style["visibility"] = "hidden";
            advSearchDiv.Style["height"] = "0";
            Master.QuickSearchVisibile = true;
            
            if (SearchType == SearchTypes.ItemSearch)
                Master.QuickSearch.SetActiveSearchField(SearchField.Items);
            else
                Master.QuickSearch.SetActiveSearchField(SearchField.Files);

            // Keeps the quick search text in the search box.
            Master.QuickSearch.MaintainSearchTerm(QuickSearchText);

            // Both grids are flagged, whichever one is shown.
            InformGridPreparedForSort();
            // From now on postbacks go straight to the results branch of Page_Load.
            ViewState[cm_showResult] = true;
        }

        /// <summary>
        /// On a first load, a quick search activates a result crumb that carries the full URL and a
        /// comparer, while the form gets the search crumb. On postbacks the crumb follows
        /// showResult.
        /// </summary>
        private void ActivateBreadcrumbprovider(bool showResult)
        {
            if (!IsPostBack)
            {
                if (QuickSearchText != null) // state for quick search
                {
                    string title = (SearchType == SearchTypes.ItemSearch) ? GetLocalizedString("IDS_BC_ITEMSEARCHRESULTS") : GetLocalizedString("IDS_BC_FILESEARCHRESULTS");
                    // The title resource has a placeholder for the search text, for example
                    // "Results for {0}" becomes "Results for bolt".
                    Master.BreadCrumbProvider.Activate(BreadCrumbLabels.SearchResult.Level, BreadCrumbLabels.SearchResult.Id, string.Format(title, QuickSearchText), 
                        Request.Url.AbsoluteUri, new SearchBreadCrumbComparer()); // the comparer allows to visit quick search results multiple times
                    Title = GetLocalizedString("IDS_SEARCHRESULT_TITLE");
                }
                else
                    Master.BreadCrumbProvider.Activate(BreadCrumbLabels.Search.Level, BreadCrumbLabels.Search.Id, GetLocalizedString("IDS_BC_SEARCH"), -1);

            }
            else // handles the advanced search form displayed again after displaying search results (ex: user clicks NEW) 
            {
                if (!showResult)
                    Master.BreadCrumbProvider.Activate(BreadCrumbLabels.Search.Level, BreadCrumbLabels.Search.Id, GetLocalizedString("IDS_BC_SEARCH"));
                else
                    Master.BreadCrumbProvider.Activate(BreadCrumbLabels.SearchResult.Level, BreadCrumbLabels.SearchResult.Id, GetLocalizedString("IDS_BC_ADVSEARCHRESULTS"));
            }
        }

      /// <summary>
      /// Compares breadcrumbs like the default comparer, except that two search-result crumbs it
      /// calls equal count as equal only when their URLs match ignoring case; otherwise the result
      /// is 1. Different quick searches therefore become separate crumbs. Because the class lists
      /// IComparer&lt;BreadCrumb&gt; again, calls through that interface reach this method instead
      /// of the base one hidden by new.
      /// </summary>
      protected class SearchBreadCrumbComparer : DefaultBreadCrumbComparer, IComparer<BreadCrumb>
      {
        #region IComparer<BreadCrumb> Members

        public new int Compare(BreadCrumb x, BreadCrumb y)
        {
            // Base result first; only a tie is refined.
            int ret = base.Compare(x, y);

            if (ret == 0)
            {
              if (BreadCrumbLabels.SearchResult.Id == y.Id && BreadCrumbLabels.SearchResult.Id == x.Id) // unless this is a search
              {
                  if (0 == string.Compare(x.Url, y.Url, true))
                      return 0;
                  else
                      return 1;
              }
            }

          return ret;
        }

        #endregion
      }

        /// <summary>
        /// Shows the item result area and prepares the item filter and grid: the filter control is
        /// hidden when both effective-only and released-only apply, otherwise its Filtering event
        /// is hooked. The default sort is item number descending when none is stored.
        /// </summary>
        private void SetItemGridControlState()
        {
            itemDiv.Style["visibility"] = "visible";
            itemDiv.Style["height"] = "400";
            m_itemFilterControl.FilterLifecycleOnly = true;

            // If both Effective and Released checkbox are checked we should not show the 
            // revision options buttons.
            if (IsEffectiveOnly && IsReleasedOnly)
            {
                m_itemFilterControl.Visible = false;
            }
            else
            {
                // The handler is attached on each request that calls this, since event wiring does
                // not carry over between requests.
                m_itemFilterControl.Filtering += new ItemFilterControl.FilterEventHandler(m_itemFilterControl_Filtering);
            }

            m_itemGridControl.GridEmptyText = GetLocalizedString("IDS_JANUS_GRIDEX_EMPTY_ITEMSEARCH_TEXT");
            // An empty sort column means no sort stored yet.
            if (String.Empty == m_gridState.GetSortColumn())
                m_gridState.SetSortColumn(ItemGateway.ItemNumber.ToString() + "|Descending");

            // The title differs between quick search and advanced search results.
            if (QuickSearchText != null)
                labelTitle.Text = GetLocalizedString("IDS_ITEMSEARCHRESULTS_TITLE");
            else
                labelTitle.Text = GetLocalizedString("IDS_ITEMSEARCHRESULTS_ADV_TITLE");

            Master.NavigationBar.SetActiveButton(NavigationButtonIds.ItemsButtonId);
        }

        /// <summary>
        /// Shows the file result area, sets its empty-grid text and title, and highlights the Files
        /// button.
        /// </summary>
        private void SetFileGridControlState()
        {
            fileDiv.Style["visibility"] = "visible";
            fileDiv.Style["height"] = "300";
            m_fileGridControl.GridEmptyText = GetLocalizedString("IDS_JANUS_GRIDEX_EMPTY_FILESEARCH_TEXT");

            if (QuickSearchText != null)
                labelTitle.Text = GetLocalizedString("IDS_FILESEARCHRESULTS_TITLE");
            else
                labelTitle.Text = GetLocalizedString("IDS_FILESEARCHRESULTS_ADV_TITLE");

            Master.NavigationBar.SetActiveButton(NavigationButtonIds.FilesButtonId);
        }

        /// <summary>
        /// Receives a new filter from the filter control and redraws the item grid with it;
        /// GetItemsSearchResults then uses this filter instead of building one.
        /// </summary>
        protected void m_itemFilterControl_Filtering(ItemRevisionFilter itemRevFilter)
        {
            m_itemRevFilter = itemRevFilter;
            m_itemGridControl.RefreshData();
        }

        /// <summary>
        /// Flags both grids as prepared for sorting whenever results are shown.
        /// </summary>
        private void InformGridPreparedForSort()
        {
            m_fileGridControl.PreparedForSort = true;
            m_itemGridControl.PreparedForSort = true;
        }

        /// <summary>
        /// Configures the state of different grids.
        /// </summary>
        private void SetGridsState()
        {
            // The state is created with the search type's name, so item and file searches each get
            // their own, and the item grid and filter control share one instance.
            m_gridState = new GridState(SearchType.ToString());
            //Setting different controls with the same gridState allows us
            //to copy the grid settngs from one control to another easily.
            if ( SearchType == SearchTypes.ItemSearch)
            {
                m_itemGridControl.GridState = m_gridState;
                m_itemFilterControl.GridState = m_gridState;
            }
            else
            {
            m_fileGridControl.GridState = m_gridState;
        }
        }

        /// <summary>
        /// Retrieves the search conditions from a xml string.
        /// </summary>
        private List<WebSearchCondition> DeserializeSearchConditions(string conditions)
        {
            // Expects a root element whose children are conditions, each holding prop, type and
            // value elements, which is the shape GetFormData writes. A condition whose property is
            // not found or whose type is missing is skipped.
            List<WebSearchCondition> searchConditions = new List<WebSearchCondition>();

            PropertyDefinitionList pdl = GetPropertyDefinitions();

            var doc = new XmlDocument();
            // With no resolver, LoadXml does not fetch external resources referenced by the
            // document.
            doc.XmlResolver = null;
            doc.LoadXml(conditions);

            // GetFormData writes no XML declaration, so the first child is the root and its first
            // child is the first condition.
            XmlNode curCond = doc.FirstChild.FirstChild;
            while (curCond != null)
            {
                WebPropertyDefinition prop = null;
                WebSearchComparer comp = null;
                string value = string.Empty;
                for (XmlNode condData = curCond.FirstChild; condData != null; condData = condData.NextSibling)
                {
                    switch (condData.Name)
                    {
                            
                        case "prop":
                                // The id text is converted with Convert.ToInt32 and looked up; an
                                // unknown id leaves prop null.
                                pdl.TryGetValue(Convert.ToInt32(condData.FirstChild.Value), out prop);
                            break;
                        case "type":
                            SearchComparerList list = WebSearchParameters.AvailableComparisons;
                            // Type holds a comparer code name, as written by Code.ToString;
                            // Enum.Parse throws on an unknown name.
                            SearchConditionType sct = (SearchConditionType)Enum.Parse(typeof(SearchConditionType), condData.FirstChild.Value);
                            comp = list.Find(sct);
                            break;
                        case "value":
                            // An empty value element has no text node, so value stays an empty
                            // string.
                            if (condData.FirstChild != null)
                            {
                            value = condData.FirstChild.Value;
                        }
                            break;
                    }
                }

                if (prop != null && comp != null)
                {
                    WebSearchCondition condition = null;
                    if (value != null)
                    {
                        condition = new WebSearchCondition(prop, comp, value);
                    }
                    else
                    {
                        condition = new WebSearchCondition(prop, comp);
                    }

                    searchConditions.Add(condition);
                }

                curCond = curCond.NextSibling;
            }

            return searchConditions;
        }

        #endregion

        #region IPrintPreviewConsumer Members

        /// <summary>
        /// Used to determine if the page can be printed.
        /// </summary>
        bool IPrintPreviewConsumer.Enabled
        {
            // True only after results have been shown outside the print view.
            get { return m_printPreviewEnabled; }
        }

        /// <summary>
        /// Searches conditions are serialized to be later processed by the PrintPreview engine.
        /// </summary>
        FormData[] IPrintPreviewConsumer.GetFormData()
        {
            // Returns null for quick search, since only advanced search conditions need passing
            // on. Otherwise it returns one field named like the view-state key holding XML such as
            // <conditions><cond><prop>5</prop><type>EqualTo</type><value>3.5</value></cond></conditions>.
            FormData[] formData = null;

            if (QuickSearchText == null)
          {
                List<WebSearchCondition> searchConditions = null;

                // The conditions stored by AddReplaceCondition.
                searchConditions = (List<WebSearchCondition>)ViewState[cm_vs_searchConditions];

                // Serialize the search conditions
                XmlDocument doc = new XmlDocument();
                XmlElement conditions = doc.CreateElement("conditions");
                doc.AppendChild(conditions);

                // Each condition becomes a cond element with its property id, comparer code name
                // and value.
                foreach (WebSearchCondition cond in searchConditions)
                {
                    XmlElement curCond = doc.CreateElement("cond");
                    conditions.AppendChild(curCond);

                    XmlElement curCondData = doc.CreateElement("prop"); curCond.AppendChild(curCondData);
                    curCondData.InnerText = cond.Property.Id.ToString();

                    curCondData = doc.CreateElement("type"); curCond.AppendChild(curCondData);
                    curCondData.InnerText = cond.Type.Code.ToString();

                    curCondData = doc.CreateElement("value"); curCond.AppendChild(curCondData);
                    curCondData.InnerText = cond.Value;

                }

                formData = new FormData[1];
                
                // Angle brackets are replaced with entity text before the XML is passed on as a
                // form value; the print view reads the posted field and hands it to
                // DeserializeSearchConditions.
                formData[0] = new FormData(cm_vs_searchConditions, doc.InnerXml.Replace("<", "&lt;").Replace(">", "&gt;"));
            }
            return formData;
        }

        #endregion

        #region IItemGridProvider Members
        /// <summary>
        /// Gets the search results if Items tab is selected and null otherwise.
        /// </summary>
        /// <returns>The search results or null.</returns>
        public List<ItemRevision> GetItems()
        {
            // The visibility style set by SetItemGridControlState marks the active kind; when item
            // results are hidden this returns null.
            if (itemDiv.Style["visibility"] == "visible")
                return GetItemsSearchResults();

            return null;
        }
        #endregion

        #region IFileGridProvider Members

        /// <summary>
        /// Gets the search results if Files tab is selected and null otherwise.
        /// </summary>
        /// <returns>The search results or null.</returns>
        public ArrayList GetFiles()
        {
            // Likewise for files: only a visible file area runs the search.
            if (fileDiv.Style["visibility"] == "visible")
                return GetFilesSearchResults();

            return null;
        }

        #endregion

        #region IGridProviderFactory Members

        public IGridProvider GetGridProvider()
        {
            // Both branches return this page, which implements both the file and item provider
            // interfaces.
            if (SearchTypes.ItemSearch == SearchType)
                return this;
            else
                return this;
        }

        #endregion

        #region "Class PropertyDefinitionComparer"

        /// <summary>
        /// comparer used to sort propertydefinitions based on DisplayName
        /// </summary>
        public class PropertyDefinitionComparer : IComparer
        {
            /// <summary>
            /// Orders property definitions by DisplayName ignoring case, using the current culture;
            /// the casts throw for objects that are not WebPropertyDefinition.
            /// </summary>
            int IComparer.Compare(Object x, Object y)
            {
                return (new CaseInsensitiveComparer().Compare(((WebPropertyDefinition)x).DisplayName, ((WebPropertyDefinition)y).DisplayName));
            }
        }

        #endregion

    }
}
