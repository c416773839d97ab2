namespace Connectivity.Explorer.Item
{
    /// <summary>The display names of the columns the item module adds to the item properties for BOM rows and file links.</summary>
    public static class ItemPropertyDefinitionIdentifiers
    {
        public const string PROP_ITEM_QTY_NAME = "Quantity";
        public const string PROP_ITEM_DETAILID_NAME = "Detail ID";
        public const string PROP_ITEM_LATEST_OBSOLETE_NAME = "Latest Obsolete";
        public const string PROP_ITEM_ASSOCFILENAME_NAME = "File Name";
        public const string PROP_ITEM_ASSOCFILEVERSION_NAME = "File Version";
        public const string PROP_ITEM_BOMORDER_NAME = "BOM Order";
    }
}
