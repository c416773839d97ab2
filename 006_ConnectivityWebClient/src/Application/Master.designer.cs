namespace Connectivity.WebClient.Application
{
    public partial class Master
    {
        protected global::Connectivity.WebClient.Framework.NavigationBar idNavigationBar;
        protected global::Connectivity.WebClient.Framework.QuickSearchControl idQuickSearch;
        protected global::Connectivity.WebClient.Framework.BackToCtrl idBackTo;
        protected global::Connectivity.WebClient.Framework.PrintPreviewCtrl idPrintPreview;
    }
}
