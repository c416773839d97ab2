using System;
using System.Collections.Generic;
using System.Linq;

using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Services.Item
{
    public partial class ItemIterationDependency
    {
        /// <summary>A link for a BOM to be set: the parent iteration uses the child iteration so many times.</summary>
        public ItemIterationDependency(long parentItemIterationId, long childItemIterationId, double quantity, int bomOrder, bool isStatic, string units)
        {
            ParentItemIterationID = parentItemIterationId;
            ChildItemIterationID = childItemIterationId;
            Quantity = quantity;
            BOMOrder = bomOrder;
            IsStatic = isStatic;
            Units = units;
        }
    }

    public partial class BOMLinkAndRevisions
    {
        /// <summary>The revision of the iteration in the BOM; null if it is not in it.</summary>
        public ItemRevision GetItemRevision(long itemIterationId)
        {
            return m_revisions.FirstOrDefault(r => r.IterationID == itemIterationId);
        }

        /// <summary>Adds the links above the iteration, all the way up, to the list; a link reached twice is added once.</summary>
        public void GetAllParentLinks(long childItemIterationId, List<ItemIterationDependency> parentLinks)
        {
            foreach (ItemIterationDependency link in m_links.Where(l => l.ChildItemIterationID == childItemIterationId))
            {
                if (parentLinks.Contains(link))
                    continue;
                parentLinks.Add(link);
                GetAllParentLinks(link.ParentItemIterationID, parentLinks);
            }
        }
    }

    /// <summary>A revision a BOM can be shown as of: its iteration and the date it took effect.</summary>
    public class BOMEffectiveRevision
    {
        public BOMEffectiveRevision(long itemIterationId, string revisionDisplay, DateTime effectiveDate)
        {
            ItemIterationId = itemIterationId;
            RevisionDisplay = revisionDisplay;
            EffectiveDate = effectiveDate;
        }

        public long ItemIterationId { get; private set; }
        public string RevisionDisplay { get; private set; }
        public DateTime EffectiveDate { get; private set; }
    }

    /// <summary>The revisions of an item that took effect (were released), the first first.</summary>
    public class EffectiveRevisionCollection
    {
        public EffectiveRevisionCollection(List<BOMEffectiveRevision> effectiveRevisions)
        {
            EffectiveRevisions = effectiveRevisions;
        }

        public List<BOMEffectiveRevision> EffectiveRevisions { get; private set; }
    }

    public partial class ItemServices
    {
        /// <summary>Replaces the BOM of an uncommitted iteration with the links given (their parent is the iteration); the iteration as stored.</summary>
        public ItemRevision SetItemBOMAssociations(ItemRevision itemRevision, List<ItemIterationDependency> links)
        {
            return new ItemRevision(Service.SetItemBOMAssociations(itemRevision.IterationID, links.Select(l => new WS.ItemAssoc
            {
                Id = l.Id, ParItemId = itemRevision.IterationID, CldItemId = l.ChildItemIterationID, Quant = l.Quantity, BOMOrder = l.BOMOrder, IsStatic = l.IsStatic, Units = l.Units
            }).ToArray()));
        }

        /// <summary>The items whose latest iterations use the iteration's item in their BOMs, and theirs, all the way up; each link from parent to child.</summary>
        public BOMLinkAndRevisions GetItemWhereUsedLinksAndRevisions(long itemIterationId)
        {
            return new BOMLinkAndRevisions(Service.GetItemWhereUsedByItemId(itemIterationId, true));
        }

        /// <summary>The released revisions of the item (the latest iteration of each), the first first, with the dates they took effect.</summary>
        public EffectiveRevisionCollection GetBOMEffectiveRevisions(long itemMasterId)
        {
            ItemRevision tip = GetTipItemRevision(itemMasterId);
            return new EffectiveRevisionCollection(GetItemRevisionHistory(tip).Where(r => r.LifecycleID == (long)LifeCycleState.LFS_RELEASED)
                .Select(r => new BOMEffectiveRevision(r.IterationID, r.Revision, r.EffectStartDate)).ToList());
        }
    }
}
