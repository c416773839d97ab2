namespace Connectivity.WebClient.Application
{
    public partial class ItemPreviewPage
    {
        protected global::Connectivity.WebClient.Framework.ContentServer idContentServer;

        /// <summary>The page's master, as its MasterType directive types it.</summary>
        public new global::Connectivity.WebClient.Application.Master Master
        {
            get { return (global::Connectivity.WebClient.Application.Master)base.Master; }
        }
    }
}
