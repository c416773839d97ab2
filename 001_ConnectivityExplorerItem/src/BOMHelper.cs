using System;

namespace Connectivity.Explorer.Item
{
    /// <summary>Rules of the rows of a BOM being edited.</summary>
    public static class BOMHelper
    {
        /// <summary>
        /// Makes the quantity of a row static (fixed for every instance) or not; only a row
        /// directly under the BOM's root, a link of the root's own BOM, has the flag.
        /// </summary>
        public static void BOMSetIsStatic(ItemUIObject root, ItemUIObject row, bool isStatic)
        {
            string parentPath = row.OccurrencePath.Substring(0, Math.Max(0, row.OccurrencePath.LastIndexOf('/')));
            if (row.RootIID != root.RootIID || parentPath != root.OccurrencePath)
                throw new InvalidOperationException("Only an item directly under " + root.Name + " can have a static quantity.");
            row.IsStatic = isStatic;
        }
    }
}
