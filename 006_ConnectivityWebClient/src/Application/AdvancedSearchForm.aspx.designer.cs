namespace Connectivity.WebClient.Application
{
    public partial class AdvancedSearchForm
    {
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden searchType;
        protected global::System.Web.UI.WebControls.Label labelTitle;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl advSearchDiv;
        protected global::System.Web.UI.WebControls.Label m_descriptionLabel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl searchTypeRow;
        protected global::System.Web.UI.WebControls.Label m_searchWithinLabel;
        protected global::System.Web.UI.WebControls.Label m_propertyLabel;
        protected global::System.Web.UI.WebControls.DropDownList m_propertyDropDownList;
        protected global::System.Web.UI.WebControls.Label m_conditionLabel;
        protected global::System.Web.UI.WebControls.DropDownList m_conditionDropDownList;
        protected global::System.Web.UI.WebControls.Label m_valueLabel;
        protected global::System.Web.UI.WebControls.TextBox m_valueTextBox;
        protected global::System.Web.UI.WebControls.DropDownList valueDropDownList;
        protected global::Connectivity.Web.UI.Controls.NumericEditBox numericEditBox;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl calendarComboDiv;
        protected global::Janus.Web.GridEX.EditControls.CalendarCombo.CalendarCombo calendarCombo;
        protected global::System.Web.UI.WebControls.Button m_addButton;
        protected global::System.Web.UI.WebControls.Button m_replaceButton;
        protected global::System.Web.UI.WebControls.Button m_removeButton;
        protected global::System.Web.UI.WebControls.ListBox m_conditionsListBox;
        protected global::System.Web.UI.WebControls.Button m_searchButton;
        protected global::System.Web.UI.WebControls.Button m_newSearchButton;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl infoDiv;
        protected global::System.Web.UI.WebControls.Label infoLabel;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl itemDiv;
        protected global::Connectivity.WebClient.Application.ItemFilterControl m_itemFilterControl;
        protected global::Connectivity.WebClient.Application.ItemGridControl m_itemGridControl;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl fileDiv;
        protected global::Connectivity.WebClient.Application.FileGridControl m_fileGridControl;

        /// <summary>The page's master, as its MasterType directive types it.</summary>
        public new global::Connectivity.WebClient.Application.Master Master
        {
            get { return (global::Connectivity.WebClient.Application.Master)base.Master; }
        }
    }
}
