namespace Connectivity.WebClient.Application
{
    public partial class FileTreeListGridControl
    {
        protected global::Janus.Web.GridEX.GridEX m_treeGrid;
    }
}
