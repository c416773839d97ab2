using Connectivity.Explorer.Framework;

namespace Connectivity.Explorer.Item
{
    /// <summary>An item revision as a row of a BOM: its quantity, order and occurrence under the BOM's root.</summary>
    public class ItemUIObject : IExplorerObject
    {
        public ItemUIObject(ItemRevisionExplorerObject itemRevision, double baseQty, int bomOrder, bool isStatic, long rootIID, string occurrencePath, long refDesId, ComponentMode mode)
        {
            ItemRevision = itemRevision;
            BaseQty = baseQty;
            BOMOrder = bomOrder;
            IsStatic = isStatic;
            RootIID = rootIID;
            OccurrencePath = occurrencePath;
            RefDesId = refDesId;
            Mode = mode;
        }

        public ItemRevisionExplorerObject ItemRevision { get; private set; }
        public double BaseQty { get; set; }
        public int BOMOrder { get; set; }

        /// <summary>Whether the quantity is fixed for every instance rather than following the design.</summary>
        public bool IsStatic { get; set; }

        /// <summary>The iteration id of the BOM's root item.</summary>
        public long RootIID { get; private set; }
        public string OccurrencePath { get; private set; }
        public long RefDesId { get; private set; }
        public ComponentMode Mode { get; private set; }

        public string Name
        {
            get { return ItemRevision != null ? ItemRevision.Name : string.Empty; }
        }

        public object ContainedObject
        {
            get { return ItemRevision != null ? ItemRevision.ItemRevision : null; }
        }

        public void RefreshState()
        {
        }

        public ImageInfo GetImage()
        {
            return ItemRevision != null ? ItemRevision.GetImage() : null;
        }
    }
}
