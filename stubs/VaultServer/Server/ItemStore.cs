// Stand-in for the vault server: its items. An item is a master with revisions, and each revision
// has iterations; an iteration that a user has just created or is editing stays uncommitted (seen
// only by that user, and it keeps other users from editing the item) until it is committed or
// deleted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;

namespace VaultServer
{
    public class ItemRecord
    {
        /// <summary>The iteration's id.</summary>
        [XmlAttribute] public long Id;
        [XmlAttribute] public long MasterId;
        [XmlAttribute] public long RevisionId;
        [XmlAttribute] public long VaultId;
        [XmlAttribute] public string ItemNumber;
        [XmlAttribute] public string Revision;
        [XmlAttribute] public string Title;
        [XmlAttribute] public string Description;
        [XmlAttribute] public string Units;
        [XmlAttribute] public long CategoryId;
        [XmlAttribute] public long LifeCycleStateId;
        [XmlAttribute] public long CreateUserId;
        [XmlAttribute] public DateTime CreateDate;
        [XmlAttribute] public DateTime EffectiveStart;
        [XmlAttribute] public DateTime EffectiveEnd;
        [XmlAttribute] public bool Committed;
        /// <summary>The user who created or is editing an uncommitted iteration.</summary>
        [XmlAttribute] public long EditUserId;
        public List<PropValueRecord> Properties = new List<PropValueRecord>();
        public List<ItemFileLinkRecord> FileLinks = new List<ItemFileLinkRecord>();
        public List<BomLinkRecord> BomLinks = new List<BomLinkRecord>();
    }

    /// <summary>A child item of an iteration's bill of materials; the child's revision is the one in effect at the BOM's date.</summary>
    public class BomLinkRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long ChildMasterId;
        [XmlAttribute] public double Quantity;
        [XmlAttribute] public int BomOrder;
        [XmlAttribute] public bool IsStatic;
        [XmlAttribute] public string Units;
    }

    /// <summary>A user-defined property's value, as text in the invariant culture.</summary>
    public class PropValueRecord
    {
        [XmlAttribute] public long DefId;
        [XmlAttribute] public string Value;
    }

    /// <summary>A file version linked to an item iteration: "Primary", "SECONDARY", "Attachment", ... (as ItemFileAssoc.Typ).</summary>
    public class ItemFileLinkRecord
    {
        [XmlAttribute] public long FileVersionId;
        [XmlAttribute] public string Type;
    }

    public class ItemLifeCycleStateRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string DefaultName;
        public List<long> Successors = new List<long>();
    }

    /// <summary>A constraint of a property's values, for one category (0 for every category).</summary>
    public class PropConstraintRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long PropDefId;
        [XmlAttribute] public long CategoryId;
        [XmlAttribute] public string Type;
        [XmlAttribute] public string Value;
    }

    /// <summary>The watermark a DWF of an item's file shows in a lifecycle state.</summary>
    public class WatermarkRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long StateId;
        [XmlAttribute] public string Text;
        [XmlAttribute] public string FontName;
        /// <summary>"Small", "Medium" or "Large".</summary>
        [XmlAttribute] public string FontSize;
        /// <summary>The text's colour, as ARGB.</summary>
        [XmlAttribute] public int Color;
        /// <summary>"Horizontal", "Diagonal" or "Border".</summary>
        [XmlAttribute] public string Position;
    }

    /// <summary>A change order and the items it controls while it is neither closed nor cancelled.</summary>
    public class ChangeOrderRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public long VaultId;
        [XmlAttribute] public string Number;
        [XmlAttribute] public string State;
        public List<long> ItemMasterIds = new List<long>();

        public bool IsOpen
        {
            get { return State != "Closed" && State != "Cancelled"; }
        }
    }

    internal static class ItemStore
    {
        public const string ItemClass = "ITEM";
        public const string RefDesClass = "REFDES";

        /// <summary>The item properties of a fresh server: (system name, display name, type).</summary>
        private static readonly string[][] s_itemProperties =
        {
            new[] { "Number", "Number", "String" },
            new[] { "Title(Item,CO)", "Title", "String" },
            new[] { "Description(Item,CO)", "Description", "String" },
            new[] { "Revision", "Revision", "String" },
            new[] { "State", "State", "String" },
            new[] { "CategoryName", "Category Name", "String" },
            new[] { "Units", "Units", "String" },
            new[] { "CreateUserName", "Created By", "String" },
            new[] { "LastModifiedDate", "Last Updated", "DateTime" },
            new[] { "EffectiveStart", "Effectivity Start", "DateTime" },
            new[] { "Thumbnail", "Thumbnail", "Image" },
            new[] { "ControlledByChangeOrder", "Controlled by Change Order", "Bool" },
        };

        /// <summary>The user-defined item properties of a fresh server.</summary>
        private static readonly string[][] s_itemUserProperties =
        {
            new[] { "Material", "Material", "String" },
        };

        /// <summary>The properties of the reference designators of a bill of materials on a fresh server.</summary>
        private static readonly string[][] s_refDesProperties =
        {
            new[] { "Tag", "Tag", "String" },
            new[] { "Location", "Location", "String" },
            new[] { "Installation", "Installation", "String" },
        };

        /// <summary>Gives a store the item definitions a fresh server has, if it lacks them; true if it did.</summary>
        public static bool EnsureItemDefinitions(VaultData data)
        {
            bool changed = false;
            if (!data.PropertyDefinitions.Any(p => p.EntityClass == ItemClass))
            {
                DocumentStore.AddDefinitions(data, ItemClass, s_itemProperties, true);
                DocumentStore.AddDefinitions(data, ItemClass, s_itemUserProperties, false);
                changed = true;
            }
            if (!data.PropertyDefinitions.Any(p => p.EntityClass == RefDesClass))
            {
                DocumentStore.AddDefinitions(data, RefDesClass, s_refDesProperties, true);
                changed = true;
            }
            if (!data.Categories.Any(c => c.EntityClass == ItemClass))
            {
                data.Categories.Add(new CategoryRecord { Id = data.NewId(), EntityClass = ItemClass, Name = "General", IsDefault = true });
                data.Categories.Add(new CategoryRecord { Id = data.NewId(), EntityClass = ItemClass, Name = "Part" });
                changed = true;
            }
            if (data.ItemLifeCycleStates.Count == 0)
            {
                // the ids the clients know: work in progress 0, in review 1, released 2, obsolete 3
                data.ItemLifeCycleStates.Add(State(0, "Work in Progress", 1, 2));
                data.ItemLifeCycleStates.Add(State(1, "In Review", 0, 2));
                // a released item taken back to work in progress starts its next revision
                data.ItemLifeCycleStates.Add(State(2, "Released", 0, 3));
                data.ItemLifeCycleStates.Add(State(3, "Obsolete"));
                changed = true;
            }
            return changed;
        }

        private static ItemLifeCycleStateRecord State(long id, string name, params long[] successors)
        {
            return new ItemLifeCycleStateRecord { Id = id, Name = name, DefaultName = name, Successors = successors.ToList() };
        }

        /// <summary>The iterations of the session's vault that the session's user may see.</summary>
        public static IEnumerable<ItemRecord> Visible(VaultData data, SessionRecord session)
        {
            long vaultId = DocumentStore.VaultOf(data, session).Id;
            return data.Items.Where(i => i.VaultId == vaultId && (i.Committed || i.EditUserId == session.UserId));
        }

        /// <summary>The latest committed iteration of each item of the session's vault.</summary>
        public static IEnumerable<ItemRecord> Tips(VaultData data, SessionRecord session)
        {
            return Visible(data, session).Where(i => i.Committed).GroupBy(i => i.MasterId).Select(g => g.OrderByDescending(i => i.Id).First());
        }

        public static ItemRecord Iteration(VaultData data, SessionRecord session, long iterationId)
        {
            ItemRecord item = Visible(data, session).FirstOrDefault(i => i.Id == iterationId);
            if (item == null)
                throw ServerFault.Create(ServerFault.NotFound, "There is no item iteration " + iterationId + " in this vault.");
            return item;
        }

        public static ItemRecord Tip(VaultData data, SessionRecord session, long masterId)
        {
            ItemRecord tip = Tips(data, session).FirstOrDefault(i => i.MasterId == masterId);
            if (tip == null)
                throw ServerFault.Create(ServerFault.NotFound, "There is no item " + masterId + " in this vault.");
            return tip;
        }

        /// <summary>The latest committed iteration of the item made by the date given; null if it had none then.</summary>
        public static ItemRecord AsOf(VaultData data, SessionRecord session, long masterId, DateTime date)
        {
            return Visible(data, session).Where(i => i.MasterId == masterId && i.Committed && i.CreateDate <= date).OrderByDescending(i => i.Id).FirstOrDefault();
        }

        /// <summary>The next free number of the vault's item numbering.</summary>
        public static string NextNumber(VaultData data)
        {
            string number;
            do
                number = (data.NextItemNumber++).ToString(CultureInfo.InvariantCulture);
            while (data.Items.Any(i => i.ItemNumber == number));
            return number;
        }

        /// <summary>A copy of an iteration as a new, uncommitted iteration of the session's user.</summary>
        public static ItemRecord NewIteration(VaultData data, SessionRecord session, ItemRecord from)
        {
            var item = new ItemRecord
            {
                Id = data.NewId(), MasterId = from.MasterId, RevisionId = from.RevisionId, VaultId = from.VaultId,
                ItemNumber = from.ItemNumber, Revision = from.Revision, Title = from.Title, Description = from.Description,
                Units = from.Units, CategoryId = from.CategoryId, LifeCycleStateId = from.LifeCycleStateId,
                CreateUserId = session.UserId, CreateDate = DateTime.Now, EffectiveStart = from.EffectiveStart, EffectiveEnd = from.EffectiveEnd,
                EditUserId = session.UserId,
                Properties = from.Properties.Select(p => new PropValueRecord { DefId = p.DefId, Value = p.Value }).ToList(),
                FileLinks = from.FileLinks.Select(l => new ItemFileLinkRecord { FileVersionId = l.FileVersionId, Type = l.Type }).ToList(),
                BomLinks = from.BomLinks.Select(l => new BomLinkRecord { Id = l.Id, ChildMasterId = l.ChildMasterId, Quantity = l.Quantity, BomOrder = l.BomOrder, IsStatic = l.IsStatic, Units = l.Units }).ToList()
            };
            data.Items.Add(item);
            return item;
        }

        /// <summary>The value of an item property of an iteration.</summary>
        public static object Value(VaultData data, ItemRecord item, PropertyDefRecord def)
        {
            switch (def.IsSystem ? def.SysName : null)
            {
                case "Number": return item.ItemNumber;
                case "Title(Item,CO)": return item.Title;
                case "Description(Item,CO)": return item.Description;
                case "Revision": return item.Revision;
                case "State":
                    ItemLifeCycleStateRecord state = data.ItemLifeCycleStates.FirstOrDefault(s => s.Id == item.LifeCycleStateId);
                    return state != null ? state.Name : null;
                case "CategoryName":
                    CategoryRecord category = data.Categories.FirstOrDefault(c => c.Id == item.CategoryId);
                    return category != null ? category.Name : null;
                case "Units": return item.Units;
                case "CreateUserName":
                    UserRecord creator = data.User(item.CreateUserId);
                    return creator != null ? creator.Name : null;
                case "LastModifiedDate": return item.CreateDate;
                case "EffectiveStart": return item.EffectiveStart;
                case "ControlledByChangeOrder": return ControlledByChangeOrder(data, item);
                case null:
                    PropValueRecord value = item.Properties.FirstOrDefault(p => p.DefId == def.Id);
                    return value == null ? null : Parse(value.Value, def.DataType);
                default: return null;
            }
        }

        /// <summary>Whether an open change order lists the item.</summary>
        public static bool ControlledByChangeOrder(VaultData data, ItemRecord item)
        {
            return data.ChangeOrders.Any(c => c.IsOpen && c.ItemMasterIds.Contains(item.MasterId));
        }

        public static object Parse(string text, string dataType)
        {
            if (text == null)
                return null;
            switch (dataType)
            {
                case "Numeric": return double.Parse(text, CultureInfo.InvariantCulture);
                case "DateTime": return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case "Bool": return bool.Parse(text);
                case "Image": return Convert.FromBase64String(text);
                default: return text;
            }
        }

        public static string Format(object value)
        {
            if (value == null)
                return null;
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            if (value is byte[])
                return Convert.ToBase64String((byte[])value);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
