namespace Connectivity.WebClient.Application
{
    public partial class ItemsList
    {
        protected global::System.Web.UI.WebControls.Label labelTitle;
        protected global::Connectivity.WebClient.Application.ItemGridControl m_itemGridControl;
        protected global::Connectivity.WebClient.Application.ItemFilterControl m_itemfilterControl;

        /// <summary>The page's master, as its MasterType directive types it.</summary>
        public new global::Connectivity.WebClient.Application.Master Master
        {
            get { return (global::Connectivity.WebClient.Application.Master)base.Master; }
        }
    }
}
