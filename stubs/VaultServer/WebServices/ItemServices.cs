// Stand-in for the vault server: its item and category services over the items, categories,
// item lifecycle states and item property values of the vault the session is signed in to.
using System;
using System.Collections.Generic;
using System.Linq;

using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    /// <summary>An iteration of an item revision.</summary>
    public class Item
    {
        public long Id { get; set; }
        public long MasterId { get; set; }
        public long RevId { get; set; }
        public string ItemNum { get; set; }
        public string RevNum { get; set; }
        public string Title { get; set; }
        public string Detail { get; set; }
        public string Units { get; set; }
        public long CatId { get; set; }
        public string CatName { get; set; }
        public long LfCycStateId { get; set; }
        public long CreateUserId { get; set; }
        public DateTime LastModDate { get; set; }
        public DateTime EffStart { get; set; }
        public DateTime EffEnd { get; set; }
        /// <summary>Whether the iteration is stored for everyone; an uncommitted one is being created or edited.</summary>
        public bool Committed { get; set; }
        /// <summary>Whether a user edits the item now.</summary>
        public bool Locked { get; set; }
        /// <summary>Whether an open change order lists the item.</summary>
        public bool ControlledByChangeOrder { get; set; }
        public ItemFileAssoc[] FileAssocs { get; set; }
    }

    /// <summary>A file version linked to an item iteration.</summary>
    public class ItemFileAssoc
    {
        public long CldFileId { get; set; }
        public string FileName { get; set; }
        public bool Cloaked { get; set; }
        /// <summary>"Primary", "PrimarySub", "SECONDARY", "SECONDARY_SUBCOMP", "TERTIARY", "STANDARD_COMPONENT" or "Attachment" (the clients' ItemFileLinkType names).</summary>
        public string Typ { get; set; }
    }

    /// <summary>A bill of materials: its items and the links between them.</summary>
    public class ItemBOM
    {
        public Item[] ItemRevArray { get; set; }
        public ItemAssoc[] ItemAssocArray { get; set; }
    }

    /// <summary>A BOM link: the parent iteration uses the child iteration, so many times.</summary>
    public class ItemAssoc
    {
        public long Id { get; set; }
        public long ParItemId { get; set; }
        public long CldItemId { get; set; }
        public double Quant { get; set; }
        public int BOMOrder { get; set; }
        public bool IsStatic { get; set; }
        public string Units { get; set; }
    }

    /// <summary>A state of the items' lifecycle and the states it may change to.</summary>
    public class ItemLfCycState
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string DefaultName { get; set; }
        public long[] NextStateIds { get; set; }
    }

    public class ItemAndCOEnable
    {
        public bool ItemEnable { get; set; }
        public bool ItemOverride { get; set; }
        public bool ChangeOrderEnable { get; set; }
        public bool ChangeOrderOverride { get; set; }
    }

    /// <summary>The watermark of DWFs in a lifecycle state.</summary>
    public class WatermarkingParameter
    {
        public long Id { get; set; }
        public long LfCycStateId { get; set; }
        public string Text { get; set; }
        public string FontName { get; set; }
        /// <summary>"Small", "Medium" or "Large".</summary>
        public string FontSize { get; set; }
        /// <summary>The text's colour, as ARGB.</summary>
        public int Color { get; set; }
        /// <summary>"Horizontal", "Diagonal" or "Border".</summary>
        public string Position { get; set; }
    }

    /// <summary>A constraint of a property's values; CatId 0 is for every category.</summary>
    public class PropConstr
    {
        public long Id { get; set; }
        public long PropDefId { get; set; }
        public long CatId { get; set; }
        public string Typ { get; set; }
        public string Val { get; set; }
    }

    /// <summary>A property of an item's latest iteration whose value breaks a constraint.</summary>
    public class PropConstrFailure
    {
        public long EntityId { get; set; }
        public long PropDefId { get; set; }
        public string ConstrTyp { get; set; }
    }

    public class ChangeOrder
    {
        public long Id { get; set; }
        public string Num { get; set; }
        public string StateName { get; set; }
    }

    public partial class ChangeOrderService : WebServiceBase<ChangeOrderSvc.SecurityHeader>
    {
        public ChangeOrderService() : base("ChangeOrderService.asmx") { }

        /// <summary>The change orders of the vault that list the item.</summary>
        public ChangeOrder[] GetChangeOrdersByItemMasterId(long itemMasterId)
        {
            return (ChangeOrder[])Invoke("GetChangeOrdersByItemMasterId", new object[] { itemMasterId }, () => Call((data, session) =>
            {
                long vaultId = DocumentStore.VaultOf(data, session).Id;
                return new object[] { data.ChangeOrders.Where(c => c.VaultId == vaultId && c.ItemMasterIds.Contains(itemMasterId))
                    .Select(c => new ChangeOrder { Id = c.Id, Num = c.Number, StateName = c.State }).ToArray() };
            }))[0];
        }
    }

    public partial class CategoryService : WebServiceBase<CategorySvc.SecurityHeader>
    {
        public CategoryService() : base("CategoryService.asmx") { }

        /// <summary>The categories of an entity class ("FILE", "ITEM").</summary>
        public Cat[] GetCategoriesByEntityClassId(string entityClassId)
        {
            return (Cat[])Invoke("GetCategoriesByEntityClassId", new object[] { entityClassId }, () => Call((data, session) =>
                new object[] { data.Categories.Where(c => c.EntityClass == entityClassId)
                    .Select(c => new Cat { CatId = c.Id, CatName = c.Name, EntClassId = c.EntityClass, IsDefault = c.IsDefault }).ToArray() }))[0];
        }
    }

    public partial class ItemService : WebServiceBase<ItemSvc.SecurityHeader>
    {
        public ItemService() : base("ItemService.asmx") { }

        /// <summary>
        /// A new item of the category given (or the default one), numbered by the vault's item
        /// numbering: its first revision's first iteration, uncommitted.
        /// </summary>
        public Item AddItemRevision(long categoryId)
        {
            return (Item)Invoke("AddItemRevision", new object[] { categoryId }, () => Call((data, session) =>
            {
                VaultRecord vault = DocumentStore.VaultOf(data, session);
                CheckWritable(session);
                CategoryRecord category = data.Categories.FirstOrDefault(c => c.EntityClass == ItemStore.ItemClass && c.Id == categoryId)
                    ?? data.Categories.First(c => c.EntityClass == ItemStore.ItemClass && c.IsDefault);
                var item = new ItemRecord
                {
                    Id = data.NewId(), MasterId = data.NewId(), RevisionId = data.NewId(), VaultId = vault.Id,
                    ItemNumber = ItemStore.NextNumber(data), Revision = "A", Title = string.Empty, Description = string.Empty, Units = "Each",
                    CategoryId = category.Id, LifeCycleStateId = 0, CreateUserId = session.UserId, CreateDate = DateTime.Now,
                    EffectiveStart = DateTime.Now, EffectiveEnd = DateTime.MaxValue, EditUserId = session.UserId
                };
                data.Items.Add(item);
                return new object[] { ToItem(data, item) };
            }))[0];
        }

        /// <summary>
        /// A new uncommitted iteration of the item revision's latest iteration, for the session's
        /// user to edit; refused while another user edits the item.
        /// </summary>
        public Item EditItem(long itemRevisionId)
        {
            return (Item)Invoke("EditItem", new object[] { itemRevisionId }, () => Call((data, session) =>
            {
                CheckWritable(session);
                ItemRecord latest = ItemStore.Visible(data, session).Where(i => i.RevisionId == itemRevisionId && i.Committed).OrderByDescending(i => i.Id).FirstOrDefault();
                if (latest == null)
                    throw ServerFault.Create(ServerFault.NotFound, "There is no item revision " + itemRevisionId + " in this vault.");
                if (!ItemAdminStore.MayChange(data, session.UserId, latest.LifeCycleStateId))
                    throw ServerFault.Create(ServerFault.RestrictionsOccurred, "The item's state is locked for you.",
                        new object[] { ServerFault.Restriction.ItemNotEditable, latest.ItemNumber });
                ItemRecord editing = data.Items.FirstOrDefault(i => i.MasterId == latest.MasterId && !i.Committed && i.EditUserId != session.UserId);
                if (editing != null)
                {
                    UserRecord user = data.User(editing.EditUserId);
                    throw ServerFault.Create(ServerFault.RestrictionsOccurred, "The item is being edited by another user.",
                        new object[] { ServerFault.Restriction.ItemLocked, latest.ItemNumber, latest.Revision, user != null ? user.Name : string.Empty });
                }
                return new object[] { ToItem(data, ItemStore.NewIteration(data, session, latest)) };
            }))[0];
        }

        /// <summary>The label after the one given: A, B, ... Z, AA, AB, ...</summary>
        internal static string NextRevision(string revision)
        {
            char[] label = (revision ?? string.Empty).ToCharArray();
            for (int n = label.Length - 1; n >= 0; n--)
            {
                if (label[n] < 'Z')
                {
                    label[n]++;
                    return new string(label);
                }
                label[n] = 'A';
            }
            return "A" + new string(label);
        }

        /// <summary>
        /// Replaces the bill of materials of the session's uncommitted iteration: each child item
        /// (by one of its iterations) with its quantity, order and whether the quantity is static.
        /// An item that is the iteration's own, or uses it somewhere below, is refused.
        /// </summary>
        public Item SetItemBOMAssociations(long itemId, ItemAssoc[] associations)
        {
            return (Item)Invoke("SetItemBOMAssociations", new object[] { itemId, associations }, () => Call((data, session) =>
            {
                ItemRecord item = Uncommitted(data, session, itemId);
                item.BomLinks = associations.Select(a => new BomLinkRecord
                {
                    Id = a.Id != 0 ? a.Id : data.NewId(), ChildMasterId = ItemStore.Iteration(data, session, a.CldItemId).MasterId,
                    Quantity = a.Quant, BomOrder = a.BOMOrder, IsStatic = a.IsStatic, Units = a.Units
                }).ToList();
                // nor in the bill of materials of an item below it
                var below = new HashSet<long>();
                List<ItemRecord> tips = ItemStore.Tips(data, session).ToList();
                for (var next = item.BomLinks.Select(l => l.ChildMasterId).ToList(); next.Count > 0; )
                    next = next.Where(below.Add).SelectMany(m => tips.Where(t => t.MasterId == m).SelectMany(t => t.BomLinks).Select(l => l.ChildMasterId)).ToList();
                if (below.Contains(item.MasterId))
                    throw ServerFault.Create(ServerFault.RestrictionsOccurred, "An item cannot be in its own bill of materials.",
                        new object[] { ServerFault.Restriction.ItemCircularDependency, item.ItemNumber });
                return new object[] { ToItem(data, item) };
            }))[0];
        }

        /// <summary>
        /// Stores the values of the session's uncommitted iterations given (number, title,
        /// description, units, category, effectivity, state) and commits them. A number that
        /// another item has, a state the item's state does not lead to and an effectivity that
        /// starts before today are refused. A state change whose transition has the next-revision
        /// action (a released item taken back to work in progress, on a fresh server) starts the
        /// item's next revision. A revision released without an effectivity of its own takes
        /// effect then.
        /// </summary>
        public Item[] UpdateAndCommitItems(Item[] items)
        {
            return (Item[])Invoke("UpdateAndCommitItems", new object[] { items }, () => Call((data, session) =>
            {
                CheckWritable(session);
                var records = items.Select(i => Uncommitted(data, session, i.Id)).ToList();
                var duplicates = items.Where(i => data.Items.Any(o => o.MasterId != i.MasterId && o.VaultId == records[0].VaultId
                    && string.Equals(o.ItemNumber, i.ItemNum, StringComparison.OrdinalIgnoreCase))).ToList();
                if (duplicates.Count > 0)
                    throw ServerFault.Create(ServerFault.RestrictionsOccurred, "Another item has the number.",
                        duplicates.Select(d => new object[] { ServerFault.Restriction.DuplicateItemNumber, d.ItemNum }).ToArray());
                var refused = items.Zip(records, (i, r) => new { i, r })
                    .Where(p => p.i.LfCycStateId != p.r.LifeCycleStateId && !data.ItemLifeCycleStates.First(s => s.Id == Tip(data, p.r).LifeCycleStateId).Successors.Contains(p.i.LfCycStateId)).ToList();
                if (refused.Count > 0)
                    throw ServerFault.Create(ServerFault.RestrictionsOccurred, "The item cannot change to that state.",
                        refused.Select(p => new object[] { ServerFault.Restriction.ItemInvalidStateTransition, p.r.ItemNumber }).ToArray());
                var past = items.Zip(records, (i, r) => new { i, r }).Where(p => p.i.EffStart != p.r.EffectiveStart && p.i.EffStart.Date < DateTime.Today).ToList();
                if (past.Count > 0)
                    throw ServerFault.Create(ServerFault.RestrictionsOccurred, "An effectivity cannot start in the past.",
                        past.Select(p => new object[] { ServerFault.Restriction.ItemEffectivityStartMustBeImmediateOrFuture, p.r.ItemNumber }).ToArray());
                for (int n = 0; n < items.Length; n++)
                {
                    Item item = items[n];
                    ItemRecord record = records[n];
                    record.ItemNumber = item.ItemNum;
                    record.Title = item.Title ?? string.Empty;
                    record.Description = item.Detail ?? string.Empty;
                    record.Units = item.Units;
                    if (data.Categories.Any(c => c.EntityClass == ItemStore.ItemClass && c.Id == item.CatId))
                        record.CategoryId = item.CatId;
                    if (item.LfCycStateId != record.LifeCycleStateId && (ItemAdminStore.TransitionAction(data, record.LifeCycleStateId, item.LfCycStateId) & ItemAdminStore.NextRevisionActions) != 0)
                    {
                        record.RevisionId = data.NewId();
                        record.Revision = NextRevision(record.Revision);
                    }
                    // a revision takes effect when it is released (state 2), unless an effectivity was set for it
                    bool released = item.LfCycStateId == 2 && record.LifeCycleStateId != 2 && item.EffStart == record.EffectiveStart;
                    record.LifeCycleStateId = item.LfCycStateId;
                    record.EffectiveStart = released ? DateTime.Now : item.EffStart;
                    record.EffectiveEnd = item.EffEnd;
                    record.CreateDate = DateTime.Now;
                    record.Committed = true;
                    record.EditUserId = 0;
                    // the other iterations of the item take its number
                    foreach (ItemRecord other in data.Items.Where(i => i.MasterId == record.MasterId))
                        other.ItemNumber = record.ItemNumber;
                }
                return new object[] { records.Select(r => ToItem(data, r)).ToArray() };
            }))[0];
        }

        /// <summary>Deletes the session's uncommitted iterations given; ids of other iterations are left alone.</summary>
        public void DeleteUncommittedItems(long[] itemIds)
        {
            Invoke("DeleteUncommittedItems", new object[] { itemIds }, () => Call((data, session) =>
            {
                data.Items.RemoveAll(i => itemIds.Contains(i.Id) && !i.Committed && i.EditUserId == session.UserId);
                return new object[] { null };
            }));
        }

        /// <summary>The latest iteration of every item of the vault.</summary>
        public Item[] GetAllLatestItems()
        {
            return (Item[])Invoke("GetAllLatestItems", new object[0], () => Call((data, session) =>
                new object[] { ItemStore.Tips(data, session).OrderBy(i => i.ItemNumber, StringComparer.OrdinalIgnoreCase).Select(i => ToItem(data, i)).ToArray() }))[0];
        }

        public Item GetLatestItemByItemMasterId(long itemMasterId)
        {
            return (Item)Invoke("GetLatestItemByItemMasterId", new object[] { itemMasterId }, () => Call((data, session) =>
                new object[] { ToItem(data, ItemStore.Tip(data, session, itemMasterId)) }))[0];
        }

        /// <summary>An iteration by its id; its links to files cloaked for the session's user are marked so.</summary>
        public Item GetItemById(long itemId)
        {
            return (Item)Invoke("GetItemById", new object[] { itemId }, () => Call((data, session) =>
                new object[] { ToItem(data, ItemStore.Iteration(data, session, itemId), session.UserId) }))[0];
        }

        /// <summary>
        /// Gives the session's uncommitted iteration the values of an earlier iteration of the item
        /// (title, description, units, category, properties and bill of materials) unless
        /// filesOnly, and the design links given (its attachments stay), and commits it.
        /// </summary>
        public Item RestoreItem(long itemId, long fromItemId, ItemFileAssoc[] fileLinks, bool filesOnly)
        {
            return (Item)Invoke("RestoreItem", new object[] { itemId, fromItemId, fileLinks, filesOnly }, () => Call((data, session) =>
            {
                ItemRecord item = Uncommitted(data, session, itemId);
                ItemRecord from = ItemStore.Iteration(data, session, fromItemId);
                if (from.MasterId != item.MasterId)
                    throw ServerFault.Create(ServerFault.NotFound, "Item iteration " + fromItemId + " is not an iteration of " + item.ItemNumber + ".");
                if (!filesOnly)
                {
                    ItemRecord copy = ItemStore.NewIteration(data, session, from);
                    data.Items.Remove(copy);
                    item.Title = copy.Title;
                    item.Description = copy.Description;
                    item.Units = copy.Units;
                    item.CategoryId = copy.CategoryId;
                    item.Properties = copy.Properties;
                    item.BomLinks = copy.BomLinks;
                }
                item.FileLinks = item.FileLinks.Where(l => l.Type == "Attachment").Concat(fileLinks.Select(l => new ItemFileLinkRecord { FileVersionId = l.CldFileId, Type = l.Typ })).ToList();
                item.CreateDate = DateTime.Now;
                item.Committed = true;
                item.EditUserId = 0;
                return new object[] { ToItem(data, item) };
            }))[0];
        }

        /// <summary>The latest iteration of each revision of the item, the first revision first.</summary>
        public Item[] GetItemHistoryByItemMasterId(long itemMasterId)
        {
            return (Item[])Invoke("GetItemHistoryByItemMasterId", new object[] { itemMasterId }, () => Call((data, session) =>
                new object[] { ItemStore.Visible(data, session).Where(i => i.MasterId == itemMasterId && i.Committed).GroupBy(i => i.RevisionId)
                    .Select(g => g.OrderByDescending(i => i.Id).First()).OrderBy(i => i.Id).Select(i => ToItem(data, i)).ToArray() }))[0];
        }

        public ItemLfCycState[] GetItemLifeCycleStates()
        {
            return (ItemLfCycState[])Invoke("GetItemLifeCycleStates", new object[0], () => Call((data, session) =>
                new object[] { data.ItemLifeCycleStates.OrderBy(s => s.Id)
                    .Select(s => new ItemLfCycState { Id = s.Id, Name = s.Name, DefaultName = s.DefaultName, NextStateIds = s.Successors.ToArray() }).ToArray() }))[0];
        }

        public ItemAndCOEnable GetEnablementConfiguration()
        {
            return (ItemAndCOEnable)Invoke("GetEnablementConfiguration", new object[0], () => Call((data, session) =>
                new object[] { new ItemAndCOEnable { ItemEnable = data.ItemEnabled, ItemOverride = data.ItemOverride, ChangeOrderEnable = data.ChangeOrderEnabled, ChangeOrderOverride = data.ChangeOrderOverride } }))[0];
        }

        public void SetEnablementConfiguration(ItemAndCOEnable enablement)
        {
            Invoke("SetEnablementConfiguration", new object[] { enablement }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                data.ItemEnabled = enablement.ItemEnable;
                data.ItemOverride = enablement.ItemOverride;
                data.ChangeOrderEnabled = enablement.ChangeOrderEnable;
                data.ChangeOrderOverride = enablement.ChangeOrderOverride;
                return new object[] { null };
            }));
        }

        public WatermarkingParameter[] GetAllDWFWatermarkDefinitions()
        {
            return (WatermarkingParameter[])Invoke("GetAllDWFWatermarkDefinitions", new object[0], () => Call((data, session) =>
                new object[] { data.Watermarks.Select(w => new WatermarkingParameter { Id = w.Id, LfCycStateId = w.StateId, Text = w.Text, FontName = w.FontName, FontSize = w.FontSize, Color = w.Color, Position = w.Position }).ToArray() }))[0];
        }

        /// <summary>
        /// Sets user-defined property values of the session's uncommitted iterations: for each
        /// iteration in turn, one value per definition (values[item * propDefIds.Length + n] for propDefIds[n]).
        /// </summary>
        public void UpdateItemProperties(long[] itemIds, long[] propDefIds, object[] values)
        {
            Invoke("UpdateItemProperties", new object[] { itemIds, propDefIds, values }, () => Call((data, session) =>
            {
                for (int i = 0; i < itemIds.Length; i++)
                {
                    ItemRecord item = Uncommitted(data, session, itemIds[i]);
                    for (int n = 0; n < propDefIds.Length; n++)
                    {
                        PropertyDefRecord def = data.PropertyDefinitions.FirstOrDefault(p => p.Id == propDefIds[n] && p.EntityClass == ItemStore.ItemClass && !p.IsSystem);
                        if (def == null)
                            throw ServerFault.Create(ServerFault.NotFound, "There is no user-defined item property " + propDefIds[n] + ".");
                        object value = values[i * propDefIds.Length + n];
                        item.Properties.RemoveAll(p => p.DefId == def.Id);
                        if (value != null)
                            item.Properties.Add(new PropValueRecord { DefId = def.Id, Value = ItemStore.Format(value) });
                    }
                }
                return new object[] { null };
            }));
        }

        /// <summary>Replaces the file links of the session's uncommitted iteration: the file versions given, each with its link type.</summary>
        public Item SetItemFileAssociations(long itemId, ItemFileAssoc[] associations)
        {
            return (Item)Invoke("SetItemFileAssociations", new object[] { itemId, associations }, () => Call((data, session) =>
            {
                ItemRecord item = Uncommitted(data, session, itemId);
                item.FileLinks = associations.Select(a => new ItemFileLinkRecord { FileVersionId = DocumentService.VersionOf(data, session, a.CldFileId).Id, Type = a.Typ }).ToList();
                return new object[] { ToItem(data, item) };
            }))[0];
        }

        /// <summary>The latest iterations of the items whose latest iteration links a version of the file.</summary>
        public Item[] GetItemsByFileId(long fileId)
        {
            return (Item[])Invoke("GetItemsByFileId", new object[] { fileId }, () => Call((data, session) =>
            {
                long masterId = DocumentService.VersionOf(data, session, fileId).MasterId;
                var versions = new HashSet<long>(data.FileVersions.Where(v => v.MasterId == masterId).Select(v => v.Id));
                return new object[] { ItemStore.Tips(data, session).Where(i => i.FileLinks.Any(l => versions.Contains(l.FileVersionId))).Select(i => ToItem(data, i)).ToArray() };
            }))[0];
        }

        /// <summary>
        /// The bill of materials of the iteration as of the date: its children (the revision of
        /// each in effect then) and, with recurse, theirs, all the way down.
        /// </summary>
        public ItemBOM GetItemBOMByItemIdAndDate(long itemId, DateTime date, bool recurse)
        {
            return (ItemBOM)Invoke("GetItemBOMByItemIdAndDate", new object[] { itemId, date, recurse }, () => Call((data, session) =>
            {
                ItemRecord root = ItemStore.Iteration(data, session, itemId);
                var items = new Dictionary<long, ItemRecord> { { root.Id, root } };
                var links = new List<ItemAssoc>();
                var pending = new Queue<ItemRecord>(new[] { root });
                while (pending.Count > 0)
                {
                    ItemRecord parent = pending.Dequeue();
                    foreach (BomLinkRecord link in parent.BomLinks.OrderBy(l => l.BomOrder))
                    {
                        ItemRecord child = ItemStore.AsOf(data, session, link.ChildMasterId, date);
                        if (child == null)
                            continue;
                        links.Add(ToAssoc(link, parent, child));
                        if (!items.ContainsKey(child.Id))
                        {
                            items[child.Id] = child;
                            if (recurse)
                                pending.Enqueue(child);
                        }
                    }
                }
                return new object[] { new ItemBOM { ItemRevArray = items.Values.Select(i => ToItem(data, i)).ToArray(), ItemAssocArray = links.ToArray() } };
            }))[0];
        }

        /// <summary>The constraints that the latest iterations of the items break.</summary>
        public PropConstrFailure[] GetPropertyConstraintFailuresByItemMasterIds(long[] itemMasterIds)
        {
            return (PropConstrFailure[])Invoke("GetPropertyConstraintFailuresByItemMasterIds", new object[] { itemMasterIds }, () => Call((data, session) =>
            {
                var failures = new List<PropConstrFailure>();
                foreach (long masterId in itemMasterIds)
                {
                    ItemRecord tip = ItemStore.Tip(data, session, masterId);
                    foreach (PropConstraintRecord constraint in data.PropConstraints.Where(c => c.CategoryId == 0 || c.CategoryId == tip.CategoryId))
                    {
                        PropertyDefRecord def = data.PropertyDefinitions.FirstOrDefault(p => p.Id == constraint.PropDefId && p.EntityClass == ItemStore.ItemClass);
                        if (def != null && !PropertyService.Satisfies(constraint, ItemStore.Value(data, tip, def)))
                            failures.Add(new PropConstrFailure { EntityId = tip.Id, PropDefId = def.Id, ConstrTyp = constraint.Type });
                    }
                }
                return new object[] { failures.ToArray() };
            }))[0];
        }

        private static ItemRecord Uncommitted(VaultData data, SessionRecord session, long itemId)
        {
            ItemRecord item = ItemStore.Iteration(data, session, itemId);
            if (item.Committed || item.EditUserId != session.UserId)
                throw ServerFault.Create(ServerFault.NotFound, "Item iteration " + itemId + " is not being edited by you.");
            return item;
        }

        /// <summary>The latest committed iteration of the item, or the iteration itself for a new item.</summary>
        private static ItemRecord Tip(VaultData data, ItemRecord item)
        {
            return data.Items.Where(i => i.MasterId == item.MasterId && i.Committed).OrderByDescending(i => i.Id).FirstOrDefault() ?? item;
        }

        private static void CheckWritable(SessionRecord session)
        {
            if (session.ReadOnly)
                throw ServerFault.Create(ServerFault.ReadOnlySession, "A read-only session cannot change items.");
        }

        private static void CheckAdministrator(VaultData data, SessionRecord session)
        {
            VaultStore.CheckAdministrator(data, session, "Only an administrator can change this setting.");
        }

        /// <summary>The entity of a BOM link from the parent iteration to the child's iteration.</summary>
        private static ItemAssoc ToAssoc(BomLinkRecord link, ItemRecord parent, ItemRecord child)
        {
            return new ItemAssoc { Id = link.Id, ParItemId = parent.Id, CldItemId = child.Id, Quant = link.Quantity, BOMOrder = link.BomOrder, IsStatic = link.IsStatic, Units = link.Units };
        }

        internal static Item ToItem(VaultData data, ItemRecord item)
        {
            return ToItem(data, item, 0);
        }

        /// <summary>The entity of an iteration; its links to files cloaked for the user given are marked so.</summary>
        internal static Item ToItem(VaultData data, ItemRecord item, long userId)
        {
            CategoryRecord category = data.Categories.FirstOrDefault(c => c.Id == item.CategoryId);
            return new Item
            {
                Id = item.Id, MasterId = item.MasterId, RevId = item.RevisionId, ItemNum = item.ItemNumber, RevNum = item.Revision,
                Title = item.Title, Detail = item.Description, Units = item.Units, CatId = item.CategoryId,
                CatName = category != null ? category.Name : string.Empty, LfCycStateId = item.LifeCycleStateId, CreateUserId = item.CreateUserId,
                LastModDate = item.CreateDate, EffStart = item.EffectiveStart, EffEnd = item.EffectiveEnd, Committed = item.Committed,
                Locked = data.Items.Any(i => i.MasterId == item.MasterId && !i.Committed),
                ControlledByChangeOrder = ItemStore.ControlledByChangeOrder(data, item),
                FileAssocs = item.FileLinks.Select(l =>
                {
                    FileVersionRecord version = data.FileVersions.FirstOrDefault(v => v.Id == l.FileVersionId);
                    FileMasterRecord master = version != null ? data.FileMasters.FirstOrDefault(m => m.Id == version.MasterId) : null;
                    return new ItemFileAssoc { CldFileId = l.FileVersionId, FileName = version != null ? version.Name : string.Empty, Typ = l.Type, Cloaked = master != null && master.CloakedFor.Contains(userId) };
                }).ToArray()
            };
        }
    }
}
