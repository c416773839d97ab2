namespace Connectivity.WebClient.Application
{
    public partial class ItemGridControl
    {
        protected global::Janus.Web.GridEX.GridEX m_gridEx;
    }
}
