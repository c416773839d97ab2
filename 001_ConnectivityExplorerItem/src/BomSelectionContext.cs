using System.Collections.Generic;

using Connectivity.Explorer.Framework;

namespace Connectivity.Explorer.Item
{
    /// <summary>The rows selected in a BOM or where-used view of the item form, and the row of the form's own revision.</summary>
    public class BomSelectionContext
    {
        public BomSelectionContext(ItemUIObject root, List<ItemUIObject> selectedObjects)
        {
            Root = root;
            SelectedObjects = selectedObjects;
        }

        public ItemUIObject Root { get; private set; }
        public List<ItemUIObject> SelectedObjects { get; private set; }

        /// <summary>The rows selected, as the commands chosen in the view work on them.</summary>
        public ExplorerSelectionSet SelectionSet
        {
            get { return new ExplorerSelectionSet(SelectedObjects.ToArray()); }
        }
    }
}
