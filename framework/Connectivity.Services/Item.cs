using System;
using System.Collections.Generic;
using System.Linq;

using Connectivity.Application.VaultBase;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.LifeCyclesAndRevisions;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Services.Item
{
    /// <summary>
    /// How a file is linked to an item, by the names the server keeps. The clients spell the
    /// primary links in two ways; each spelling is the same value, kept as Primary or PrimarySub.
    /// </summary>
    public enum ItemFileLinkType
    {
        Primary,
        PRIMARY = Primary,
        PrimarySub,
        PRIMARY_SUBCOMP = PrimarySub,
        SECONDARY,
        SECONDARY_SUBCOMP,
        TERTIARY,
        STANDARD_COMPONENT,
        Attachment,
        SpecialAttachment,
        File_Parent_Child
    }

    /// <summary>A file version linked to an item revision.</summary>
    public class FileAssociation
    {
        /// <summary>Which links a caller asks for: design links (Primary the primary ones, Member those to sub-components), attachments, or every link (UpDown).</summary>
        public enum AssociationType
        {
            Primary,
            DESIGN,
            Attachment,
            Member,
            UpDown
        }

        public FileAssociation(long fileIterationId, string fileName, string fileVersion, AssociationType type, bool isPinned, ItemFileLinkType fileLinkType, bool fileCloaked)
        {
            FileIterationID = fileIterationId;
            FileName = fileName;
            FileVersion = fileVersion;
            Type = type;
            FileCloaked = fileCloaked;
            FileLinkType = fileLinkType;
            IsPinned = isPinned;
        }

        public long FileIterationID { get; private set; }
        public string FileName { get; private set; }
        public string FileVersion { get; private set; }
        public AssociationType Type { get; private set; }
        public bool FileCloaked { get; private set; }
        public ItemFileLinkType FileLinkType { get; private set; }
        public bool IsPinned { get; private set; }

        internal static FileAssociation FromWebService(WS.ItemFileAssoc assoc)
        {
            var linkType = (ItemFileLinkType)Enum.Parse(typeof(ItemFileLinkType), assoc.Typ);
            AssociationType type = linkType == ItemFileLinkType.Attachment || linkType == ItemFileLinkType.SpecialAttachment ? AssociationType.Attachment
                : linkType == ItemFileLinkType.Primary ? AssociationType.Primary
                : linkType == ItemFileLinkType.PrimarySub || linkType == ItemFileLinkType.SECONDARY_SUBCOMP ? AssociationType.Member : AssociationType.DESIGN;
            return new FileAssociation(assoc.CldFileId, assoc.FileName, string.Empty, type, false, linkType, assoc.Cloaked);
        }
    }

    /// <summary>An iteration of an item revision, as the server returned it; the edit form changes its values.</summary>
    public class ItemRevision : IEntity, ILifeCycleControlled
    {
        /// <summary>How an item is added to a change order.</summary>
        public enum AddToCOTypes
        {
        }

        private readonly List<FileAssociation> m_fileAssociations;

        public ItemRevision(WS.Item item)
        {
            IterationID = item.Id;
            MasterID = item.MasterId;
            RevisionID = item.RevId;
            ItemNumber = item.ItemNum;
            Revision = item.RevNum;
            Title = item.Title;
            Description = item.Detail;
            Unit = item.Units;
            CategoryId = item.CatId;
            CategoryName = item.CatName;
            LifecycleID = item.LfCycStateId;
            LastModifiedDate = item.LastModDate;
            EffectStartDate = item.EffStart;
            EffectEndDate = item.EffEnd;
            Committed = item.Committed;
            Locked = item.Locked;
            ControlledByChangeOrder = item.ControlledByChangeOrder;
            m_fileAssociations = (item.FileAssocs ?? new WS.ItemFileAssoc[0]).Select(FileAssociation.FromWebService).ToList();
        }

        public long IterationID { get; private set; }
        public long MasterID { get; private set; }
        public long RevisionID { get; private set; }

        public long Id
        {
            get { return IterationID; }
        }

        public long EntityIterationId
        {
            get { return IterationID; }
        }

        public long EntityMasterId
        {
            get { return MasterID; }
        }

        public string ItemNumber { get; set; }

        public string Name
        {
            get { return ItemNumber; }
        }

        public string Revision { get; private set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public long CategoryId { get; set; }
        public string CategoryName { get; private set; }
        public long LifecycleID { get; set; }
        public DateTime LastModifiedDate { get; private set; }
        public DateTime EffectStartDate { get; set; }
        public DateTime EffectEndDate { get; set; }

        string ILifeCycleControlled.Number
        {
            get { return ItemNumber; }
        }

        DateTime ILifeCycleControlled.EffectiveDate
        {
            get { return EffectStartDate; }
            set { EffectStartDate = value; }
        }

        DateTime ILifeCycleControlled.ExpireDate
        {
            get { return EffectEndDate; }
            set { EffectEndDate = value; }
        }

        /// <summary>Whether the iteration is stored for everyone; false while it is created or edited.</summary>
        public bool Committed { get; private set; }

        /// <summary>Whether a user edits the item now.</summary>
        public bool Locked { get; private set; }

        /// <summary>Whether an open change order lists the item, so that only the change order may change it.</summary>
        public bool ControlledByChangeOrder { get; private set; }

        /// <summary>Where the revision was reached from, such as a BOM link; kept with the revision by its caches.</summary>
        public object LinkInfo { get; set; }

        public List<FileAssociation> GetFileAssociations(FileAssociation.AssociationType type)
        {
            return m_fileAssociations.Where(a => a.Type == type || type == FileAssociation.AssociationType.UpDown || (type == FileAssociation.AssociationType.DESIGN && (a.Type == FileAssociation.AssociationType.Primary || a.Type == FileAssociation.AssociationType.Member))).ToList();
        }

        /// <summary>Takes the file links the iteration has as stored.</summary>
        internal void TakeFileAssociations(ItemRevision stored)
        {
            m_fileAssociations.Clear();
            m_fileAssociations.AddRange(stored.m_fileAssociations);
        }

        /// <summary>Iterations are the same when their ids are.</summary>
        public override bool Equals(object obj)
        {
            var other = obj as ItemRevision;
            return other != null && other.IterationID == IterationID;
        }

        public override int GetHashCode()
        {
            return IterationID.GetHashCode();
        }

        internal WS.Item ToWebService()
        {
            return new WS.Item
            {
                Id = IterationID, MasterId = MasterID, RevId = RevisionID, ItemNum = ItemNumber, RevNum = Revision, Title = Title,
                Detail = Description, Units = Unit, CatId = CategoryId, LfCycStateId = LifecycleID, EffStart = EffectStartDate, EffEnd = EffectEndDate
            };
        }
    }

    /// <summary>A BOM link: the parent iteration uses the child iteration, so many times.</summary>
    public partial class ItemIterationDependency
    {
        internal ItemIterationDependency(WS.ItemAssoc link)
        {
            Id = link.Id;
            ParentItemIterationID = link.ParItemId;
            ChildItemIterationID = link.CldItemId;
            Quantity = link.Quant;
            BOMOrder = link.BOMOrder;
            IsStatic = link.IsStatic;
            Units = link.Units;
        }

        public long Id { get; private set; }
        public long ParentItemIterationID { get; private set; }
        public long ChildItemIterationID { get; private set; }
        public double Quantity { get; private set; }
        public int BOMOrder { get; private set; }
        public bool IsStatic { get; private set; }
        public string Units { get; private set; }
    }

    /// <summary>A bill of materials as of a date: the revisions in it and the links between them.</summary>
    public partial class BOMLinkAndRevisions
    {
        public enum BOMType
        {
            Engineering
        }

        /// <summary>What the BOM is read for, and what a view of it shows.</summary>
        [Flags]
        public enum BOMViewEditOptions
        {
            View = 0,
            ShowChildren = 1,
            ShowBOM = 2,
            CollapseBOMToRootPartOnlyIfItHasNoChildren = 4,
            // the web client's views of a BOM: one level, the parts list, a row per reference
            // designator (which adds their columns); UNLOCKED is a BOM viewed, not edited, and All
            // every level of it
            REFDES = CollapseBOMToRootPartOnlyIfItHasNoChildren,
            UNLOCKED = 8,
            FIRSTLEVEL = 16,
            PARTLIST = 32,
            All = UNLOCKED | ShowBOM
        }

        private readonly List<ItemRevision> m_revisions;
        private readonly List<ItemIterationDependency> m_links;

        internal BOMLinkAndRevisions(WS.ItemBOM bom)
        {
            m_revisions = ItemServices.ToRevisions(bom.ItemRevArray);
            m_links = (bom.ItemAssocArray ?? new WS.ItemAssoc[0]).Select(l => new ItemIterationDependency(l)).ToList();
        }

        /// <summary>Adds the links under the iteration, all the way down, to the list; a link reached twice is added once.</summary>
        public void GetAllChildLinks(long parentItemIterationId, List<ItemIterationDependency> childLinks)
        {
            foreach (ItemIterationDependency link in m_links.Where(l => l.ParentItemIterationID == parentItemIterationId))
            {
                if (childLinks.Contains(link))
                    continue;
                childLinks.Add(link);
                GetAllChildLinks(link.ChildItemIterationID, childLinks);
            }
        }
    }

    /// <summary>A state of the items' lifecycle.</summary>
    public class LifeCycleDefinition : ILifeCycleState
    {
        internal LifeCycleDefinition(WS.ItemLfCycState state)
        {
            Id = state.Id;
            Name = state.Name;
            DefaultName = state.DefaultName;
            SuccessorStateIDs = state.NextStateIds ?? new long[0];
        }

        public long Id { get; private set; }
        public string Name { get; set; }
        public string DefaultName { get; private set; }
        public long[] SuccessorStateIDs { get; private set; }
    }

    /// <summary>The value of a property of an object (an item iteration).</summary>
    public class PropertyItem
    {
        public PropertyItem(long objectId, PropertyDefinition definition, object value)
            : this(objectId, definition != null ? definition.Id : 0, value)
        {
        }

        internal PropertyItem(long objectId, long propertyDefinitionId, object value)
        {
            ObjectID = objectId;
            PropertyDefinitionID = propertyDefinitionId;
            Value = value;
        }

        public long ObjectID { get; private set; }
        public long PropertyDefinitionID { get; private set; }
        public object Value { get; set; }
    }

    /// <summary>The property values of one item iteration, by definition.</summary>
    public class _ItemProperties
    {
        private readonly Dictionary<long, ItemProperty> m_properties = new Dictionary<long, ItemProperty>();

        public _ItemProperties(long itemIterationId)
        {
            ItemIterationId = itemIterationId;
        }

        public long ItemIterationId { get; private set; }

        public void Add(PropertyDefinition definition, ItemProperty property)
        {
            m_properties[definition.Id] = property;
        }

        internal ItemProperty Get(PropertyDefinition definition)
        {
            ItemProperty property;
            return m_properties.TryGetValue(definition.Id, out property) ? property : null;
        }
    }

    /// <summary>One property value of an item iteration.</summary>
    public class ItemProperty
    {
        public ItemProperty(_ItemProperties owner, PropertyDefinition definition, PropertyItem propertyItem)
        {
            Definition = definition;
            PropertyItem = propertyItem;
        }

        public PropertyDefinition Definition { get; private set; }
        public PropertyItem PropertyItem { get; private set; }
    }

    /// <summary>The user-defined properties of an item iteration: every definition, with its value or none.</summary>
    public class ItemProperties
    {
        private readonly _ItemProperties m_values;
        private readonly List<PropertyDefinition> m_definitions;

        public ItemProperties(_ItemProperties values, List<PropertyDefinition> definitions)
        {
            m_values = values;
            m_definitions = definitions;
        }

        /// <summary>A property per definition; one without a value gets one with a null value, kept for what is then set.</summary>
        public List<ItemProperty> GetPropertyList()
        {
            foreach (PropertyDefinition definition in m_definitions.Where(d => m_values.Get(d) == null))
                m_values.Add(definition, new ItemProperty(m_values, definition, new PropertyItem(m_values.ItemIterationId, definition, null)));
            return m_definitions.Select(d => m_values.Get(d)).ToList();
        }
    }

    /// <summary>A property of an item whose value breaks one of its constraints.</summary>
    public class ConstraintFailure
    {
        internal ConstraintFailure(WS.PropConstrFailure failure)
        {
            ItemIterationId = failure.EntityId;
            PropertyDefinitionId = failure.PropDefId;
            ConstraintType = (PropertyConstraintType)Enum.Parse(typeof(PropertyConstraintType), failure.ConstrTyp);
        }

        public long ItemIterationId { get; private set; }
        public long PropertyDefinitionId { get; private set; }
        public PropertyConstraintType ConstraintType { get; private set; }
    }

    /// <summary>The item services of the vault the application is signed in to.</summary>
    public partial class ItemServices
    {
        private static readonly ItemServices s_instance = new ItemServices();

        public static ItemServices Instance
        {
            get { return s_instance; }
        }

        private static WS.ItemService Service
        {
            get { return ConnectionManager.Instance.Connection.WebServiceManager.ItemService; }
        }

        internal static List<ItemRevision> ToRevisions(IEnumerable<WS.Item> items)
        {
            return (items ?? new WS.Item[0]).Select(i => new ItemRevision(i)).ToList();
        }

        /// <summary>A new item of the category given, numbered by the server: an uncommitted first iteration.</summary>
        public ItemRevision AddItemRevision(long categoryId)
        {
            return new ItemRevision(Service.AddItemRevision(categoryId));
        }

        /// <summary>A new, uncommitted iteration of the revision for this user to edit.</summary>
        public ItemRevision EditItemRevision(ItemRevision itemRevision)
        {
            return new ItemRevision(Service.EditItem(itemRevision.RevisionID));
        }

        /// <summary>Stores the values of uncommitted iterations and commits them.</summary>
        public List<ItemRevision> UpdateAndCommitItemRevisions(List<ItemRevision> itemRevisions)
        {
            return ToRevisions(Service.UpdateAndCommitItems(itemRevisions.Select(r => r.ToWebService()).ToArray()));
        }

        public void DeleteItemIterations(List<ItemRevision> itemRevisions)
        {
            Service.DeleteUncommittedItems(itemRevisions.Select(r => r.IterationID).ToArray());
        }

        /// <summary>Replaces the file links of an uncommitted iteration, which then has them; the iteration with its new links.</summary>
        public ItemRevision SetFileAssociations(ItemRevision itemRevision, List<FileAssociation> associations)
        {
            var stored = new ItemRevision(Service.SetItemFileAssociations(itemRevision.IterationID, associations.Select(a => new WS.ItemFileAssoc
            {
                CldFileId = a.FileIterationID,
                Typ = (a.FileLinkType == ItemFileLinkType.Primary ? "Primary" : a.FileLinkType == ItemFileLinkType.PrimarySub ? "PrimarySub" : a.FileLinkType.ToString())
            }).ToArray()));
            itemRevision.TakeFileAssociations(stored);
            return stored;
        }

        /// <summary>The file links of the iteration as the server has them now, with the links to files cloaked for this user marked so.</summary>
        public List<ItemFileLink> GetItemFileLinks(ItemRevision itemRevision)
        {
            return (Service.GetItemById(itemRevision.IterationID).FileAssocs ?? new WS.ItemFileAssoc[0]).Select(l => new ItemFileLink(l)).ToList();
        }

        /// <summary>The earlier revisions of the item that were released, which it can be restored to: the latest iteration of each, the first revision first.</summary>
        public List<ItemRevision> GetRestorableItemRevisions(long itemMasterId)
        {
            ItemRevision tip = GetTipItemRevision(itemMasterId);
            return GetItemRevisionHistory(tip).Where(r => r.RevisionID != tip.RevisionID && r.LifecycleID == (long)LifeCycleState.LFS_RELEASED).ToList();
        }

        /// <summary>
        /// Restores an uncommitted iteration to an earlier one (its values too, unless
        /// restoreFileOnly), with the design links given, and commits it.
        /// </summary>
        public ItemRevision RestoreItem(long itemIterationId, long fromItemIterationId, long primaryId, bool isPrimarySubcomp, List<long> secondaryIds, List<long> standardComponentIds, List<long> secondarySubcompIds, bool restoreFileOnly)
        {
            var links = new List<WS.ItemFileAssoc>();
            if (primaryId > 0)
                links.Add(new WS.ItemFileAssoc { CldFileId = primaryId, Typ = isPrimarySubcomp ? "PrimarySub" : "Primary" });
            links.AddRange(secondaryIds.Select(id => new WS.ItemFileAssoc { CldFileId = id, Typ = ItemFileLinkType.SECONDARY.ToString() }));
            links.AddRange(standardComponentIds.Select(id => new WS.ItemFileAssoc { CldFileId = id, Typ = ItemFileLinkType.STANDARD_COMPONENT.ToString() }));
            links.AddRange(secondarySubcompIds.Select(id => new WS.ItemFileAssoc { CldFileId = id, Typ = ItemFileLinkType.SECONDARY_SUBCOMP.ToString() }));
            return new ItemRevision(Service.RestoreItem(itemIterationId, fromItemIterationId, links.ToArray(), restoreFileOnly));
        }

        /// <summary>The latest revisions of the items that link a version of the file.</summary>
        public List<ItemRevision> GetItemRevisionsByFileId(long fileVersionId)
        {
            return ToRevisions(Service.GetItemsByFileId(fileVersionId));
        }

        public ItemRevision GetItemRevisionByItemIterationId(long itemIterationId)
        {
            return new ItemRevision(Service.GetItemById(itemIterationId));
        }

        public ItemRevision GetTipItemRevision(long itemMasterId)
        {
            return new ItemRevision(Service.GetLatestItemByItemMasterId(itemMasterId));
        }

        public List<ItemRevision> GetTipItemRevisions()
        {
            return ToRevisions(Service.GetAllLatestItems());
        }

        /// <summary>The latest iteration of each revision of the item, the first revision first.</summary>
        public List<ItemRevision> GetItemRevisionHistory(ItemRevision itemRevision)
        {
            return ToRevisions(Service.GetItemHistoryByItemMasterId(itemRevision.MasterID));
        }

        /// <summary>The BOM of the iteration as of the date, all the way down.</summary>
        public BOMLinkAndRevisions GetAllBOMLinksAndRevisionsByDate(long itemIterationId, DateTime date, BOMLinkAndRevisions.BOMType bomType, BOMLinkAndRevisions.BOMViewEditOptions options)
        {
            return new BOMLinkAndRevisions(Service.GetItemBOMByItemIdAndDate(itemIterationId, date, true));
        }

        public List<LifeCycleDefinition> GetLifeCycleDefinitions()
        {
            return Service.GetItemLifeCycleStates().Select(s => new LifeCycleDefinition(s)).ToList();
        }

        /// <summary>The values of the properties given of the item iterations given.</summary>
        public List<PropertyItem> GetPropertyItems(List<long> itemIterationIds, List<long> propertyDefinitionIds)
        {
            WS.PropInst[] values = ConnectionManager.Instance.Connection.WebServiceManager.PropertyService.GetProperties("ITEM", itemIterationIds.ToArray(), propertyDefinitionIds.ToArray());
            return values.Where(v => v.Val != null).Select(v => new PropertyItem(v.EntityId, v.PropDefId, v.Val)).ToList();
        }

        /// <summary>
        /// Sets user-defined property values of uncommitted iterations, the values of each
        /// iteration in turn in the order of the definitions, and commits the iterations.
        /// </summary>
        public void UpdateItemProperties(long[] itemIterationIds, long[] propertyDefinitionIds, object[] values)
        {
            Service.UpdateItemProperties(itemIterationIds, propertyDefinitionIds, values);
            Service.UpdateAndCommitItems(itemIterationIds.Select(id => Service.GetItemById(id)).ToArray());
        }

        public List<ConstraintFailure> GetPropConstraintFailuresByMasterIds(List<long> itemMasterIds)
        {
            return Service.GetPropertyConstraintFailuresByItemMasterIds(itemMasterIds.ToArray()).Select(f => new ConstraintFailure(f)).ToList();
        }

        public WS.ItemAndCOEnable GetEnablementConfiguration()
        {
            return Service.GetEnablementConfiguration();
        }

        public void SetEnablementConfiguration(WS.ItemAndCOEnable enablement)
        {
            Service.SetEnablementConfiguration(enablement);
        }

        public List<WS.WatermarkingParameter> GetAllDWFWatermarkDefinitions()
        {
            return Service.GetAllDWFWatermarkDefinitions().ToList();
        }
    }
}
