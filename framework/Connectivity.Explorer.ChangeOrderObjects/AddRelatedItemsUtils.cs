using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.ChangeOrderObjects.Forms
{
    /// <summary>Adding the items related to others to a change order: how the objects of a list are checked for it.</summary>
    public static class AddRelatedItemsUtils
    {
        /// <summary>Checks the object (or not) for the change order, as the way given adds it.</summary>
        public delegate void ChangeExplorerObjectCheckStateDelegate(IExplorerObject explorerObject, ItemRevision.AddToCOTypes addToCOType);

        /// <summary>Whether the object, or what it holds, is checked for the change order and whether it is not.</summary>
        public delegate void QueryExplorerObjectCheckStateDelegate(IExplorerObject explorerObject, out bool hasChecked, out bool hasUnchecked);
    }
}
