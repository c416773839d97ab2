using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>An item revision as the property pane shows it.</summary>
    public class ItemVerticalGridBoundObject : VerticalGridBoundObject
    {
        public ItemVerticalGridBoundObject(ItemRevisionExplorerObject itemRevision)
            : base(itemRevision)
        {
            // The revision is kept so that code holding this object can reach it directly.
            ItemRevision = itemRevision.ItemRevision;
        }

        public ItemRevision ItemRevision { get; private set; }
    }
}
