using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>What a change of an item shown in a BOM changed, for the views that show the item elsewhere.</summary>
    public enum ChangedDataType
    {
        ItemTitle
    }

    /// <summary>Item values changed in a BOM: the new value by item number.</summary>
    public delegate void ItemPropetiesChangedHandler(Dictionary<string, string> changed, ChangedDataType type);

    public delegate void DataChangedEventHandler(object sender, DataChangedEventArgs e);

    /// <summary>A change of the BOM being edited, and the rows it changed.</summary>
    public class DataChangedEventArgs : EventArgs
    {
        public enum DataChangedType
        {
            /// <summary>Quantities or static flags of rows changed.</summary>
            QTYCHANGE,
            /// <summary>Items were added under the BOM's root.</summary>
            ADDITEMS,
            /// <summary>Numbers of items in the BOM changed.</summary>
            CHANGEITEMNUM,
            /// <summary>Items of the BOM were added to a change order.</summary>
            ADDTOCO
        }

        public DataChangedEventArgs(DataChangedType changeType, List<ItemUIObject> objects)
        {
            ChangeType = changeType;
            Objects = objects;
        }

        public DataChangedType ChangeType { get; private set; }
        public List<ItemUIObject> Objects { get; private set; }
    }

    /// <summary>
    /// The BOM of an item revision as the item form shows and edits it: a row (ItemUIObject) for
    /// the revision and one for each occurrence of an item under it, as of a date. The BOM of an
    /// iteration the form edits can be changed: items added under its root (stored with the
    /// iteration at once, as the server refuses what it must), and the quantities and static
    /// flags of the rows directly under the root, which Save stores. New and updated items are
    /// those that the item's latest committed iteration does not have, or has with another total
    /// quantity or static flag.
    /// </summary>
    public class BomUIMgr
    {
        public const string NumberKey = "Number";
        public const string TitleKey = "Title(Item,CO)";
        public const string QtyKey = "ItemQty{Internal}";
        public const string DetailIdKey = "ItemDetailId{Internal}";
        public const string LatestObsoleteKey = "LatestObsolete{Internal}";
        public const string AssocFileKey = "ItemAssocFile{Internal}";
        public const string AssocFileVersionKey = "ItemAssocFileVersion{Internal}";
        public const string BomOrderKey = "ItemBomOrder{Internal}";

        private readonly Dictionary<ItemUIObject, List<ItemUIObject>> m_children = new Dictionary<ItemUIObject, List<ItemUIObject>>();
        private readonly Dictionary<ItemUIObject, ItemUIObject> m_parents = new Dictionary<ItemUIObject, ItemUIObject>();
        private readonly Dictionary<ItemUIObject, string> m_units = new Dictionary<ItemUIObject, string>();
        private Dictionary<long, double> m_baselineTotals = new Dictionary<long, double>();
        private Dictionary<long, bool> m_baselineStatic = new Dictionary<long, bool>();
        private ItemUIObject m_root;
        private ComponentMode m_mode;
        private DateTime m_date;
        private bool m_editable;

        public event DataChangedEventHandler DataChangedListener;

        /// <summary>The row of the revision whose BOM is shown; null before Load.</summary>
        public ItemUIObject Root
        {
            get { return m_root; }
        }

        /// <summary>Whether the BOM may be changed: the latest BOM of an iteration the form creates or edits.</summary>
        public bool Editable
        {
            get { return m_editable; }
        }

        /// <summary>Whether the BOM has changes that Save has not stored yet.</summary>
        public bool IsDirty { get; set; }

        /// <summary>
        /// Reads the BOM of the revision as of the date, all the way down; latest says that it is
        /// the revision's latest BOM, which the form may change in its mode.
        /// </summary>
        public void Load(ItemRevisionExplorerObject revision, DateTime date, ComponentMode mode, bool latest)
        {
            m_mode = mode;
            m_date = date;
            m_editable = latest && !revision.ItemRevision.Committed && (mode == ComponentMode.EDIT_MODE || mode == ComponentMode.NEW_MODE);
            m_children.Clear();
            m_parents.Clear();
            m_units.Clear();
            m_root = new ItemUIObject(revision, 1, 0, false, revision.ItemRevision.IterationID, revision.ItemRevision.MasterID.ToString(CultureInfo.InvariantCulture), 0, mode);
            m_children[m_root] = new List<ItemUIObject>();
            AddBom(m_root, revision.ItemRevision);
            IsDirty = false;

            // the latest committed iteration is what an edit is compared with; what the form does
            // not edit, or creates, has nothing to be compared with
            m_baselineTotals = Totals(m_root);
            m_baselineStatic = StaticFlags(m_root);
            if (m_editable && mode == ComponentMode.NEW_MODE)
            {
                m_baselineTotals = new Dictionary<long, double>();
                m_baselineStatic = new Dictionary<long, bool>();
            }
            else if (m_editable)
            {
                var baseline = new BomUIMgr();
                baseline.Load(new ItemRevisionExplorerObject(ItemServices.Instance.GetTipItemRevision(revision.ItemRevision.MasterID)), date, ComponentMode.READ_MODE, false);
                m_baselineTotals = baseline.Totals(baseline.Root);
                m_baselineStatic = baseline.StaticFlags(baseline.Root);
            }
        }

        /// <summary>Adds the rows of the iteration's BOM under the row, all the way down; an item is not repeated under itself.</summary>
        private void AddBom(ItemUIObject row, ItemRevision iteration)
        {
            BOMLinkAndRevisions bom = ItemServices.Instance.GetAllBOMLinksAndRevisionsByDate(iteration.IterationID, m_date,
                BOMLinkAndRevisions.BOMType.Engineering, BOMLinkAndRevisions.BOMViewEditOptions.View);
            var links = new List<ItemIterationDependency>();
            bom.GetAllChildLinks(iteration.IterationID, links);
            AddChildren(row, iteration.IterationID, bom, links);
        }

        private void AddChildren(ItemUIObject parent, long parentIterationId, BOMLinkAndRevisions bom, List<ItemIterationDependency> links)
        {
            foreach (ItemIterationDependency link in links.Where(l => l.ParentItemIterationID == parentIterationId).OrderBy(l => l.BOMOrder))
            {
                ItemRevision child = bom.GetItemRevision(link.ChildItemIterationID);
                ItemUIObject row = AddRow(parent, child, link.Quantity, link.BOMOrder, link.IsStatic, link.Units);
                if (!IsAbove(row, child.MasterID))
                    AddChildren(row, child.IterationID, bom, links);
            }
        }

        private ItemUIObject AddRow(ItemUIObject parent, ItemRevision child, double quantity, int bomOrder, bool isStatic, string units)
        {
            var row = new ItemUIObject(new ItemRevisionExplorerObject(child), quantity, bomOrder, isStatic, m_root.RootIID,
                parent.OccurrencePath + "/" + child.MasterID.ToString(CultureInfo.InvariantCulture), 0, m_mode);
            m_children[parent].Add(row);
            m_children[row] = new List<ItemUIObject>();
            m_parents[row] = parent;
            m_units[row] = units;
            return row;
        }

        /// <summary>Whether the item is one of the row's ancestors.</summary>
        private bool IsAbove(ItemUIObject row, long masterId)
        {
            for (ItemUIObject parent = GetParent(row); parent != null; parent = GetParent(parent))
                if (parent.ItemRevision.ItemRevision.MasterID == masterId)
                    return true;
            return false;
        }

        /// <summary>The rows directly under the row, in their BOM order.</summary>
        public List<ItemUIObject> GetChildren(ItemUIObject row)
        {
            List<ItemUIObject> children;
            return m_children.TryGetValue(row, out children) ? children : new List<ItemUIObject>();
        }

        /// <summary>The row the row is under; null for the root.</summary>
        public ItemUIObject GetParent(ItemUIObject row)
        {
            ItemUIObject parent;
            return m_parents.TryGetValue(row, out parent) ? parent : null;
        }

        /// <summary>The row's depth under the root: 0 for the root, 1 for its own BOM's rows.</summary>
        public int GetLevel(ItemUIObject row)
        {
            int level = 0;
            for (ItemUIObject parent = GetParent(row); parent != null; parent = GetParent(parent))
                level++;
            return level;
        }

        /// <summary>Every row under the root, each before the rows under it.</summary>
        public List<ItemUIObject> GetAllRows()
        {
            var rows = new List<ItemUIObject>();
            if (m_root != null)
                Collect(m_root, rows);
            rows.Remove(m_root);
            return rows;
        }

        private void Collect(ItemUIObject row, List<ItemUIObject> rows)
        {
            rows.Add(row);
            foreach (ItemUIObject child in GetChildren(row))
                Collect(child, rows);
        }

        /// <summary>
        /// The parts list: a row for each item under the root, with its total quantity (the
        /// product of the quantities down to each occurrence, added up).
        /// </summary>
        public List<ItemUIObject> GetPartsList()
        {
            Dictionary<long, double> totals = Totals(m_root);
            var parts = new List<ItemUIObject>();
            foreach (ItemUIObject row in GetAllRows())
            {
                long masterId = row.ItemRevision.ItemRevision.MasterID;
                if (parts.Any(p => p.ItemRevision.ItemRevision.MasterID == masterId))
                    continue;
                parts.Add(new ItemUIObject(row.ItemRevision, totals[masterId], row.BOMOrder, row.IsStatic, row.RootIID, row.OccurrencePath, row.RefDesId, m_mode));
            }
            return parts;
        }

        /// <summary>Whether the item of the row is in the BOM but not in the latest committed iteration's.</summary>
        public bool IsNew(ItemUIObject row)
        {
            return !m_baselineTotals.ContainsKey(row.ItemRevision.ItemRevision.MasterID);
        }

        /// <summary>Whether the item of the row has another total quantity or static flag than in the latest committed iteration's BOM.</summary>
        public bool IsUpdated(ItemUIObject row)
        {
            long masterId = row.ItemRevision.ItemRevision.MasterID;
            double total;
            bool isStatic;
            if (!m_baselineTotals.TryGetValue(masterId, out total))
                return false;
            return Math.Abs(Totals(m_root)[masterId] - total) > 1e-9
                || (StaticFlags(m_root).TryGetValue(masterId, out isStatic) && m_baselineStatic.ContainsKey(masterId) && m_baselineStatic[masterId] != isStatic);
        }

        private Dictionary<long, double> Totals(ItemUIObject root)
        {
            var totals = new Dictionary<long, double>();
            AddTotals(root, 1, totals);
            totals.Remove(root.ItemRevision.ItemRevision.MasterID);
            return totals;
        }

        private void AddTotals(ItemUIObject row, double multiplier, Dictionary<long, double> totals)
        {
            foreach (ItemUIObject child in GetChildren(row))
            {
                long masterId = child.ItemRevision.ItemRevision.MasterID;
                double quantity = multiplier * child.BaseQty;
                double total;
                totals[masterId] = (totals.TryGetValue(masterId, out total) ? total : 0) + quantity;
                AddTotals(child, quantity, totals);
            }
        }

        private Dictionary<long, bool> StaticFlags(ItemUIObject root)
        {
            return GetChildren(root).GroupBy(r => r.ItemRevision.ItemRevision.MasterID).ToDictionary(g => g.Key, g => g.First().IsStatic);
        }

        /// <summary>
        /// Adds the items under the root, once each, with a quantity of 1 (an item already there,
        /// the root's own item, or one of the wrong kind is passed over) and stores the BOM; a BOM
        /// the server refuses is left as it was and the refusal thrown.
        /// </summary>
        public List<ItemUIObject> AddItems(List<ItemRevision> items)
        {
            if (!m_editable)
                throw new InvalidOperationException(Resource.IDS_ITEM_NOT_EDITABLE);
            var added = new List<ItemUIObject>();
            foreach (ItemRevision item in items)
            {
                if (item.MasterID == m_root.ItemRevision.ItemRevision.MasterID || GetChildren(m_root).Any(r => r.ItemRevision.ItemRevision.MasterID == item.MasterID))
                    continue;
                int order = GetChildren(m_root).Select(r => r.BOMOrder).DefaultIfEmpty(0).Max() + 1;
                added.Add(AddRow(m_root, item, 1, order, false, item.Unit));
            }
            if (added.Count == 0)
                return added;
            try
            {
                Save();
            }
            catch
            {
                foreach (ItemUIObject row in added)
                    Remove(row);
                throw;
            }
            foreach (ItemUIObject row in added)
                AddBom(row, row.ItemRevision.ItemRevision);
            Fire(DataChangedEventArgs.DataChangedType.ADDITEMS, added);
            return added;
        }

        private void Remove(ItemUIObject row)
        {
            foreach (ItemUIObject child in GetChildren(row).ToList())
                Remove(child);
            ItemUIObject parent = GetParent(row);
            if (parent != null)
                m_children[parent].Remove(row);
            m_children.Remove(row);
            m_parents.Remove(row);
            m_units.Remove(row);
        }

        /// <summary>
        /// Sets a value of a row as a cell edit gives it: the quantity of a row directly under the
        /// root (a number above zero), or the title of the root's revision. Any other value, or a
        /// BOM that may not be changed, is refused with a message and the row kept as it was.
        /// </summary>
        public void SetPropertyForUIObj(string propertyKey, ItemUIObject uiObj, object value)
        {
            if (m_editable && propertyKey == QtyKey && GetLevel(uiObj) == 1)
            {
                double quantity;
                if (!double.TryParse(Convert.ToString(value, CultureInfo.CurrentCulture), NumberStyles.Float, CultureInfo.CurrentCulture, out quantity) || quantity <= 0)
                {
                    CommonMessageBox.Show(Resource.IDS_INVALID_BOM_QTY_MSG, Resource.IDS_INVALID_BOM_QTY_CAPTION, ButtonType.OKonly, MessageBoxIcon.Warning);
                    return;
                }
                uiObj.BaseQty = quantity;
                IsDirty = true;
                Fire(DataChangedEventArgs.DataChangedType.QTYCHANGE, new List<ItemUIObject> { uiObj });
            }
            else if (m_editable && propertyKey == TitleKey && uiObj == m_root)
            {
                uiObj.ItemRevision.ItemRevision.Title = Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            else
            {
                CommonMessageBox.Show(Resource.IDS_ITEM_NOT_EDITABLE, ExplorerApp.Instance.Title, ButtonType.OKonly, MessageBoxIcon.Warning);
            }
        }

        /// <summary>Takes the quantities and static flags of the rows given (copies of rows, matched by their occurrence) into the BOM.</summary>
        public void FireQtyChangeEvent(List<ItemUIObject> changed)
        {
            var rows = new List<ItemUIObject>();
            foreach (ItemUIObject copy in changed)
            {
                ItemUIObject row = GetAllRows().FirstOrDefault(r => r.OccurrencePath == copy.OccurrencePath);
                if (row == null)
                    continue;
                row.BaseQty = copy.BaseQty;
                row.IsStatic = copy.IsStatic;
                rows.Add(row);
            }
            IsDirty = true;
            Fire(DataChangedEventArgs.DataChangedType.QTYCHANGE, rows);
        }

        /// <summary>Reads the rows' items again, for numbers changed elsewhere; the root's revision is the form's own and stays.</summary>
        public void FireItemNumberChangeEvent()
        {
            var tips = new Dictionary<long, ItemRevision>();
            foreach (ItemUIObject row in GetAllRows())
            {
                long masterId = row.ItemRevision.ItemRevision.MasterID;
                if (!tips.ContainsKey(masterId))
                    tips[masterId] = ItemServices.Instance.GetTipItemRevision(masterId);
                row.ItemRevision.ItemRevision = tips[masterId];
            }
            Fire(DataChangedEventArgs.DataChangedType.CHANGEITEMNUM, GetAllRows());
        }

        /// <summary>Stores the rows directly under the root, with their quantities and static flags, as the edited iteration's BOM.</summary>
        public void Save()
        {
            if (!m_editable)
                return;
            ItemRevision root = m_root.ItemRevision.ItemRevision;
            ItemServices.Instance.SetItemBOMAssociations(root, GetChildren(m_root).Select(r =>
                new ItemIterationDependency(root.IterationID, r.ItemRevision.ItemRevision.IterationID, r.BaseQty, r.BOMOrder, r.IsStatic, m_units[r])).ToList());
            IsDirty = false;
        }

        /// <summary>The value of a row for a column, by the column's property (system name); null where the row has none.</summary>
        public object GetValue(ItemUIObject row, string propertyKey)
        {
            ItemRevision revision = row.ItemRevision.ItemRevision;
            bool isRoot = row == m_root;
            switch (propertyKey)
            {
                case NumberKey: return revision.ItemNumber;
                case "Revision": return revision.Revision;
                case TitleKey: return revision.Title;
                case "Description(Item,CO)": return revision.Description;
                case "State": return ItemUI.ItemStateName(revision.LifecycleID);
                case "CategoryName": return revision.CategoryName;
                case "Units": return revision.Unit;
                case "LastModifiedDate": return revision.LastModifiedDate;
                case "EffectiveStart": return revision.EffectStartDate;
                case QtyKey: return isRoot ? null : (object)row.BaseQty;
                case BomOrderKey: return isRoot ? null : (object)row.BOMOrder;
                case DetailIdKey: return isRoot ? null : DetailId(row);
                case LatestObsoleteKey:
                    return ItemUI.ItemIsProduct(ItemServices.Instance.GetTipItemRevision(revision.MasterID).LifecycleID == ItemUI.LifeCycleDef_Obsolete_StateId);
                case AssocFileKey:
                case AssocFileVersionKey:
                    FileAssociation primary = revision.GetFileAssociations(FileAssociation.AssociationType.Primary).FirstOrDefault();
                    return primary == null ? null : propertyKey == AssocFileKey ? primary.FileName : primary.FileVersion;
            }
            PropertyProvider provider = ExplorerApp.PropertyManager.GetProviderCache(typeof(ItemUIObject));
            PropertyDefinition definition = provider != null ? provider.Definitions[propertyKey] : null;
            if (definition == null || definition.IsSystem)
                return null;
            ItemProperty property = row.ItemRevision.UDPs.GetPropertyList().FirstOrDefault(p => p.Definition.Id == definition.Id);
            return property != null ? ItemUI.GetDisplayValue(property.PropertyItem.Value, definition.DataType) : null;
        }

        /// <summary>The value of a row for a column as its cell shows it: a date as its short date.</summary>
        public object GetDisplayValue(ItemUIObject row, string propertyKey)
        {
            object value = GetValue(row, propertyKey);
            return value is DateTime ? ((DateTime)value).ToString("d", CultureInfo.CurrentCulture) : value;
        }

        /// <summary>The row's place in the BOM: the BOM orders from the root down, such as 2.1.</summary>
        private string DetailId(ItemUIObject row)
        {
            var orders = new List<string>();
            for (ItemUIObject r = row; GetParent(r) != null; r = GetParent(r))
                orders.Insert(0, r.BOMOrder.ToString(CultureInfo.CurrentCulture));
            return string.Join(".", orders);
        }

        private void Fire(DataChangedEventArgs.DataChangedType type, List<ItemUIObject> rows)
        {
            if (DataChangedListener != null)
                DataChangedListener(this, new DataChangedEventArgs(type, rows));
        }
    }
}
