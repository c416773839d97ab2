// Stand-in for the vault server: where an item is used, over the bills of materials of the
// latest iterations of the vault's items.
using System.Collections.Generic;
using System.Linq;

using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    public partial class ItemService
    {
        /// <summary>
        /// The items whose latest iterations list the iteration's item in their bills of materials
        /// and, with recurse, the items that use those, all the way up; with the links from each
        /// parent to the iteration it was reached from.
        /// </summary>
        public ItemBOM GetItemWhereUsedByItemId(long itemId, bool recurse)
        {
            return (ItemBOM)Invoke("GetItemWhereUsedByItemId", new object[] { itemId, recurse }, () => Call((data, session) =>
            {
                ItemRecord root = ItemStore.Iteration(data, session, itemId);
                var items = new Dictionary<long, ItemRecord> { { root.Id, root } };
                var links = new List<ItemAssoc>();
                var pending = new Queue<ItemRecord>(new[] { root });
                List<ItemRecord> tips = ItemStore.Tips(data, session).ToList();
                while (pending.Count > 0)
                {
                    ItemRecord child = pending.Dequeue();
                    foreach (ItemRecord parent in tips.Where(p => p.MasterId != child.MasterId))
                    {
                        List<BomLinkRecord> uses = parent.BomLinks.Where(l => l.ChildMasterId == child.MasterId).ToList();
                        links.AddRange(uses.Select(l => new ItemAssoc { Id = l.Id, ParItemId = parent.Id, CldItemId = child.Id, Quant = l.Quantity, BOMOrder = l.BomOrder, IsStatic = l.IsStatic, Units = l.Units }));
                        if (uses.Count > 0 && !items.ContainsKey(parent.Id))
                        {
                            items[parent.Id] = parent;
                            if (recurse)
                                pending.Enqueue(parent);
                        }
                    }
                }
                return new object[] { new ItemBOM { ItemRevArray = items.Values.Select(i => ToItem(data, i)).ToArray(), ItemAssocArray = links.ToArray() } };
            }))[0];
        }
    }
}
