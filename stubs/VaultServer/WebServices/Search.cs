// Stand-in for the vault server: searches for file versions and item revisions by the values of
// their properties, the effectivity of item revisions, where items are used, and the reference
// designators of bills of materials.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

using Autodesk.Connectivity.WebServices;
using VaultServer;

namespace VaultServer
{
    public partial class VaultData
    {
        public List<RefDesRecord> ReferenceDesignators = new List<RefDesRecord>();
    }

    /// <summary>
    /// A reference designator of a BOM link: one placement of the child in the parent, with the
    /// values of the reference designator properties. The link keeps it through the parent's
    /// iterations.
    /// </summary>
    public class RefDesRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long BomLinkId;
        public List<PropValueRecord> Properties = new List<PropValueRecord>();
    }

    /// <summary>How a search condition's operator (SrchCond.SrchOper) compares a property's value with the condition's text.</summary>
    internal static class Search
    {
        public const long Contains = 1, DoesNotContain = 2, IsExactly = 3, IsEmpty = 4, IsNotEmpty = 5, LessThan = 6,
            LessThanOrEqual = 7, GreaterThan = 8, GreaterThanOrEqual = 9, NotEqual = 10, IsTrue = 11, IsFalse = 12;

        /// <summary>
        /// Whether an entity meets the condition: the property's value, or for AllProperties the
        /// value of any property (of every one for DoesNotContain).
        /// </summary>
        public static bool Meets(SrchCond condition, List<PropertyDefRecord> definitions, Func<PropertyDefRecord, object> value)
        {
            if (condition.PropTyp == "AllProperties" || condition.PropTyp == "AllPropertiesAndContent")
            {
                IEnumerable<PropertyDefRecord> searched = definitions.Where(d => d.DataType != "Image");
                return condition.SrchOper == DoesNotContain
                    ? searched.All(d => Matches(value(d), condition.SrchOper, condition.SrchTxt))
                    : searched.Any(d => Matches(value(d), condition.SrchOper, condition.SrchTxt));
            }
            return Matches(value(Definition(definitions, condition.PropDefId)), condition.SrchOper, condition.SrchTxt);
        }

        public static PropertyDefRecord Definition(List<PropertyDefRecord> definitions, long id)
        {
            PropertyDefRecord definition = definitions.FirstOrDefault(d => d.Id == id);
            if (definition == null)
                throw ServerFault.Create(ServerFault.NotFound, "There is no property " + id + " to search by.");
            return definition;
        }

        public static bool Matches(object value, long op, string text)
        {
            string shown = Text(value);
            text = text ?? string.Empty;
            switch (op)
            {
                case Contains: return shown.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0;
                case DoesNotContain: return shown.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) < 0;
                case IsEmpty: return shown.Length == 0;
                case IsNotEmpty: return shown.Length > 0;
                case IsTrue: return value is bool && (bool)value;
                case IsFalse: return value is bool && !(bool)value;
            }
            int? order = Compare(value, text);
            switch (op)
            {
                case IsExactly: return order == 0;
                case NotEqual: return order != 0;
                case LessThan: return order < 0;
                case LessThanOrEqual: return order <= 0;
                case GreaterThan: return order > 0;
                case GreaterThanOrEqual: return order >= 0;
                default: throw ServerFault.Create(ServerFault.NotFound, "There is no search operator " + op + ".");
            }
        }

        /// <summary>The value against the text, as a date, number, yes/no or text as the value is; null when the text is none of that.</summary>
        private static int? Compare(object value, string text)
        {
            if (value == null)
                return null;
            if (value is DateTime)
            {
                // to the second, as the condition's text gives the time
                DateTime date, time = (DateTime)value;
                return Date(text, out date) ? time.AddTicks(-(time.Ticks % TimeSpan.TicksPerSecond)).CompareTo(date) : (int?)null;
            }
            if (value is double || value is int || value is long)
            {
                double number;
                return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out number) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number)
                    ? Convert.ToDouble(value).CompareTo(number) : (int?)null;
            }
            if (value is bool)
                return text == "1" || string.Equals(text, bool.TrueString, StringComparison.OrdinalIgnoreCase) ? ((bool)value).CompareTo(true)
                    : text == "0" || string.Equals(text, bool.FalseString, StringComparison.OrdinalIgnoreCase) ? ((bool)value).CompareTo(false) : (int?)null;
            return string.Compare(Text(value), text, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>A date of a condition: with a time it is universal time in the invariant format, otherwise a local day.</summary>
        private static bool Date(string text, out DateTime date)
        {
            if (text.Contains(":"))
                return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out date);
            return DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.AssumeLocal, out date)
                || DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date);
        }

        /// <summary>A value as the clients show it.</summary>
        public static string Text(object value)
        {
            if (value == null || value is byte[])
                return string.Empty;
            return Convert.ToString(value, CultureInfo.CurrentCulture);
        }

        /// <summary>The entities in the order of the sorts given, the first sort first; empty values first when ascending.</summary>
        public static List<T> Sort<T>(IEnumerable<T> entities, SrchSort[] sorts, List<PropertyDefRecord> definitions, Func<T, PropertyDefRecord, object> value)
        {
            List<T> sorted = entities.ToList();
            foreach (SrchSort sort in Enumerable.Reverse(sorts ?? new SrchSort[0]))
            {
                PropertyDefRecord definition = Definition(definitions, sort.PropDefId);
                Comparison<object> order = (x, y) => x == null ? (y == null ? 0 : -1) : y == null ? 1
                    : x.GetType() == y.GetType() && x is IComparable ? ((IComparable)x).CompareTo(y) : string.Compare(Text(x), Text(y), StringComparison.CurrentCultureIgnoreCase);
                sorted = (sort.SortAsc ? sorted.OrderBy(e => value(e, definition), Comparer<object>.Create(order))
                    : sorted.OrderByDescending(e => value(e, definition), Comparer<object>.Create(order))).ToList();
            }
            return sorted;
        }

        /// <summary>
        /// Where a revision stands against its effectivity: a released revision is effective from
        /// its effectivity start (pending before it) until a later revision of the item is
        /// released and effective (then superseded); an obsolete one has expired, and the others
        /// are not effective.
        /// </summary>
        public static string Effectivity(VaultData data, ItemRecord item)
        {
            const long released = 2, obsolete = 3;
            DateTime now = DateTime.Now;
            if (item.LifeCycleStateId == obsolete)
                return "Expired";
            if (item.LifeCycleStateId != released)
                return "NotEffective";
            if (item.EffectiveStart > now)
                return "Pending";
            bool superseded = data.Items.Where(i => i.MasterId == item.MasterId && i.Committed && i.RevisionId > item.RevisionId)
                .GroupBy(i => i.RevisionId).Select(g => g.OrderByDescending(i => i.Id).First())
                .Any(i => i.LifeCycleStateId == released && i.EffectiveStart <= now);
            return superseded ? "Superceded" : "Effective";
        }
    }
}

namespace Autodesk.Connectivity.WebServices
{
    /// <summary>
    /// A condition of a search: the property (PropDefId; none for PropTyp "AllProperties", which
    /// looks in every property), the operator and the text to compare with.
    /// </summary>
    public class SrchCond
    {
        public long PropDefId { get; set; }
        public long SrchOper { get; set; }
        public string SrchTxt { get; set; }
        public string PropTyp { get; set; }
    }

    public class SrchSort
    {
        public long PropDefId { get; set; }
        public bool SortAsc { get; set; }
    }

    /// <summary>A reference designator of a BOM link (ItemAssoc.Id) and its property values.</summary>
    public class RefDes
    {
        public long Id { get; set; }
        public long BomLinkId { get; set; }
        public PropInst[] Props { get; set; }
    }

    public partial class DocumentService
    {
        /// <summary>
        /// The file versions in the folder and its subfolders (hidden files left out) that meet
        /// every condition (for PropTyp "AllPropertiesAndContent" the text may also be in the
        /// contents): the latest version of each file, or with latestOnly false every version; in
        /// the order of the sorts given.
        /// </summary>
        public File[] FindFilesBySearchConditions(long folderId, SrchCond[] conditions, SrchSort[] sorts, bool latestOnly)
        {
            return (File[])Invoke("FindFilesBySearchConditions", new object[] { folderId, conditions, sorts, latestOnly }, () => Call((data, session) =>
            {
                var folders = new HashSet<long> { FolderOf(data, session, folderId).Id };
                for (int count = 0; count != folders.Count; )
                {
                    count = folders.Count;
                    folders.UnionWith(data.Folders.Where(f => folders.Contains(f.ParentId)).Select(f => f.Id));
                }
                List<PropertyDefRecord> definitions = data.PropertyDefinitions.Where(p => p.EntityClass == DocumentStore.FileClass).ToList();
                IEnumerable<FileVersionRecord> versions = data.FileMasters.Where(m => folders.Contains(m.FolderId) && !m.Hidden)
                    .SelectMany(m => latestOnly ? new[] { DocumentStore.Latest(data, m.Id) } : (IEnumerable<FileVersionRecord>)data.FileVersions.Where(v => v.MasterId == m.Id).OrderBy(v => v.VersionNumber));
                Func<FileVersionRecord, PropertyDefRecord, object> value = (v, d) => PropertyService.Value(data, v, d.SysName);
                VaultRecord vault = DocumentStore.VaultOf(data, session);
                Func<FileVersionRecord, SrchCond, bool> meets = (v, c) => Search.Meets(c, definitions, d => value(v, d))
                    || (c.PropTyp == "AllPropertiesAndContent" && Search.Matches(System.IO.File.ReadAllText(DocumentStore.ContentPath(vault, v)), c.SrchOper, c.SrchTxt));
                List<FileVersionRecord> found = versions.Where(v => (conditions ?? new SrchCond[0]).All(c => meets(v, c))).ToList();
                return new object[] { Search.Sort(found, sorts, definitions, value).Select(v => ToFile(data, v)).ToArray() };
            }))[0];
        }
    }

    public partial class ItemService
    {
        /// <summary>
        /// The item revisions of the vault that meet every condition: the latest iteration of
        /// each item, or with latestOnly false of each revision; by item number, or in the order
        /// of the sorts given.
        /// </summary>
        public Item[] FindItemsBySearchConditions(SrchCond[] conditions, SrchSort[] sorts, bool latestOnly)
        {
            return (Item[])Invoke("FindItemsBySearchConditions", new object[] { conditions, sorts, latestOnly }, () => Call((data, session) =>
            {
                IEnumerable<ItemRecord> items = latestOnly ? ItemStore.Tips(data, session)
                    : ItemStore.Visible(data, session).Where(i => i.Committed).GroupBy(i => i.RevisionId).Select(g => g.OrderByDescending(i => i.Id).First());
                List<PropertyDefRecord> definitions = data.PropertyDefinitions.Where(p => p.EntityClass == ItemStore.ItemClass).ToList();
                Func<ItemRecord, PropertyDefRecord, object> value = (i, d) => ItemStore.Value(data, i, d);
                List<ItemRecord> found = items.OrderBy(i => i.ItemNumber, StringComparer.OrdinalIgnoreCase).ThenBy(i => i.RevisionId)
                    .Where(i => (conditions ?? new SrchCond[0]).All(c => Search.Meets(c, definitions, d => value(i, d)))).ToList();
                return new object[] { Search.Sort(found, sorts, definitions, value).Select(i => ToItem(data, i)).ToArray() };
            }))[0];
        }

        /// <summary>The effectivity of each iteration given: "Effective", "Pending", "Superceded", "Expired" or "NotEffective".</summary>
        public string[] GetItemEffectivities(long[] itemIds)
        {
            return (string[])Invoke("GetItemEffectivities", new object[] { itemIds }, () => Call((data, session) =>
                new object[] { itemIds.Select(id => Search.Effectivity(data, ItemStore.Iteration(data, session, id))).ToArray() }))[0];
        }

        /// <summary>
        /// Where the iteration's item is used: the latest iterations of the items whose bills of
        /// materials list it and, with recurse, of the items that use those, all the way up; with
        /// the links from each parent to the iteration it was reached from.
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
                        foreach (BomLinkRecord link in parent.BomLinks.Where(l => l.ChildMasterId == child.MasterId))
                            links.Add(ToAssoc(link, parent, child));
                        if (parent.BomLinks.Any(l => l.ChildMasterId == child.MasterId) && !items.ContainsKey(parent.Id))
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

        /// <summary>The reference designators of the BOM links of the iterations given.</summary>
        public RefDes[] GetReferenceDesignatorsByItemIds(long[] itemIds)
        {
            return (RefDes[])Invoke("GetReferenceDesignatorsByItemIds", new object[] { itemIds }, () => Call((data, session) =>
            {
                var linkIds = new HashSet<long>(itemIds.SelectMany(id => ItemStore.Iteration(data, session, id).BomLinks.Select(l => l.Id)));
                return new object[] { data.ReferenceDesignators.Where(r => linkIds.Contains(r.BomLinkId)).Select(r => ToRefDes(data, r)).ToArray() };
            }))[0];
        }

        public RefDes[] GetReferenceDesignatorsByIds(long[] refDesIds)
        {
            return (RefDes[])Invoke("GetReferenceDesignatorsByIds", new object[] { refDesIds }, () => Call((data, session) =>
                new object[] { refDesIds.Select(id => data.ReferenceDesignators.FirstOrDefault(r => r.Id == id))
                    .Where(r => r != null).Select(r => ToRefDes(data, r)).ToArray() }))[0];
        }

        /// <summary>
        /// Replaces the reference designators of a BOM link of the session's uncommitted
        /// iteration; each designator's values are for reference designator properties.
        /// </summary>
        public RefDes[] SetReferenceDesignators(long itemId, long bomLinkId, RefDes[] designators)
        {
            return (RefDes[])Invoke("SetReferenceDesignators", new object[] { itemId, bomLinkId, designators }, () => Call((data, session) =>
            {
                ItemRecord item = Uncommitted(data, session, itemId);
                if (!item.BomLinks.Any(l => l.Id == bomLinkId))
                    throw ServerFault.Create(ServerFault.NotFound, "Item iteration " + itemId + " has no BOM link " + bomLinkId + ".");
                var records = designators.Select(d => new RefDesRecord
                {
                    Id = data.NewId(), BomLinkId = bomLinkId,
                    Properties = (d.Props ?? new PropInst[0]).Select(p =>
                    {
                        if (!data.PropertyDefinitions.Any(def => def.Id == p.PropDefId && def.EntityClass == ItemStore.RefDesClass))
                            throw ServerFault.Create(ServerFault.NotFound, "There is no reference designator property " + p.PropDefId + ".");
                        return new PropValueRecord { DefId = p.PropDefId, Value = ItemStore.Format(p.Val) };
                    }).ToList()
                }).ToList();
                data.ReferenceDesignators.RemoveAll(r => r.BomLinkId == bomLinkId);
                data.ReferenceDesignators.AddRange(records);
                return new object[] { records.Select(r => ToRefDes(data, r)).ToArray() };
            }))[0];
        }

        private static RefDes ToRefDes(VaultData data, RefDesRecord record)
        {
            return new RefDes
            {
                Id = record.Id, BomLinkId = record.BomLinkId,
                Props = record.Properties.Select(p => new PropInst
                {
                    EntityId = record.Id, PropDefId = p.DefId,
                    Val = ItemStore.Parse(p.Value, data.PropertyDefinitions.First(d => d.Id == p.DefId).DataType)
                }).ToArray()
            };
        }
    }
}
