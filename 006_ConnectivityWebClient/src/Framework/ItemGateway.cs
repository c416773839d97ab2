using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using EntityCategory = Autodesk.DataManagement.Client.Framework.Vault.Currency.Entities.EntityCategory;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Services.Item;
using Connectivity.Services.LifeCyclesAndRevisions;
using EDataType = Connectivity.Request.Foundation.Currency.PropertyDefinition.EDataType;
using ViewOptions = Connectivity.Services.Item.BOMLinkAndRevisions.BOMViewEditOptions;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.WebClient.Framework
{
    /// <summary>The web client's way to the vault's items.</summary>
    public class ItemGateway
    {
        private const string ItemClass = "ITEM";
        private const string RefDesClass = "REFDES";

        /// <summary>The columns of a bill of materials' rows that the client fills itself: (id, display name).</summary>
        private static readonly Tuple<long, string>[] s_bomRowColumns =
        {
            Tuple.Create(-199991L, "Detail ID"), Tuple.Create(-199998L, "Quantity"), Tuple.Create(-199997L, "File Name"),
            Tuple.Create(-199996L, "File Version"), Tuple.Create(-199993L, "BOM Order")
        };

        /// <summary>The property of a revision's effectivity, which the client works out from the server's answer.</summary>
        private const long EffectivityId = -199990;

        public static long CategoryGlyph, CategoryGlyphVer, CategoryName, CategoryNameVer, ControlledByChangeOrder, Description, Equivalence,
            ITEM_INSTALLATION_PROPERTY, ITEM_LOCATION_PROPERTY, ITEM_TAG_PROPERTY, ItemEffectivity, ItemEffectivityStart, ItemNumber, ItemThumbnail,
            LastModifiedDate, NumManualAttachments, PropertyCompliance, PropertyComplianceVer, RevNumber, State, Title;

        private readonly Connection m_connection;
        private PropertyDefinitionList m_definitions;
        private PropertyDefinitionList m_bomDefinitions;

        /// <summary>Reads the server's item and reference designator property definitions, which give the property ids.</summary>
        public ItemGateway(Connection connection)
        {
            m_connection = connection;
            if (connection != null)
                LoadDefinitions();
        }

        private WS.ItemService Items
        {
            get { return m_connection.WebServiceManager.ItemService; }
        }

        private void LoadDefinitions()
        {
            var ids = new Dictionary<string, long>();
            m_definitions = FileGateway.Definitions(m_connection, ItemClass, ids);
            m_definitions[EffectivityId] = new WebPropertyDefinition { Id = EffectivityId, Name = "ItemEffectivity", Key = "ItemEffectivity", DisplayName = "Effectivity", DataType = EDataType.Text, Internal = true };
            m_bomDefinitions = new PropertyDefinitionList();
            foreach (var definition in m_definitions.Concat(FileGateway.Definitions(m_connection, RefDesClass, ids)))
                m_bomDefinitions[definition.Key] = definition.Value;
            foreach (var column in s_bomRowColumns)
                m_bomDefinitions[column.Item1] = new WebPropertyDefinition { Id = column.Item1, Name = column.Item2, Key = column.Item2, DisplayName = column.Item2, DataType = EDataType.Text, Internal = true };
            Func<string, long> id = name => ids.ContainsKey(name) ? ids[name] : 0;
            ItemNumber = id("Number"); RevNumber = id("Revision"); Title = id("Title(Item,CO)"); Description = id("Description(Item,CO)");
            State = id("State"); CategoryName = id("CategoryName"); CategoryNameVer = id("CategoryName(Ver)"); CategoryGlyph = id("CategoryGlyph");
            CategoryGlyphVer = id("CategoryGlyph(Ver)"); ControlledByChangeOrder = id("ControlledByChangeOrder"); Equivalence = id("Equivalence");
            LastModifiedDate = id("LastModifiedDate"); ItemEffectivityStart = id("EffectiveStart"); ItemEffectivity = EffectivityId;
            ItemThumbnail = id("Thumbnail"); NumManualAttachments = id("NumManualAttachments"); PropertyCompliance = id("Compliance");
            PropertyComplianceVer = id("Compliance(Ver)");
            ITEM_TAG_PROPERTY = id("Tag"); ITEM_LOCATION_PROPERTY = id("Location"); ITEM_INSTALLATION_PROPERTY = id("Installation");
        }

        public PropertyDefinitionList GetAllItemPropertyDefinitions()
        {
            return m_definitions;
        }

        /// <summary>The properties a bill of materials shows: the items', their reference designators' and its rows'.</summary>
        public PropertyDefinitionList GetAllItemBomPropertyDefinitions()
        {
            return m_bomDefinitions;
        }

        public List<EntityCategory> GetItemTypeDefinitions()
        {
            return m_connection.WebServiceManager.CategoryService.GetCategoriesByEntityClassId(ItemClass).Select(c => new EntityCategory(c.CatName)).ToList();
        }

        /// <summary>The item lifecycle state with the id given; null when there is none.</summary>
        public WS.ItemLfCycState GetLifeCycleDefById(long id)
        {
            return Items.GetItemLifeCycleStates().FirstOrDefault(s => s.Id == id);
        }

        public ItemRevision GetItemRevisionByItemIterationId(long iterationId)
        {
            return new ItemRevision(Items.GetItemById(iterationId));
        }

        /// <summary>The latest iteration of each revision of the item, the first revision first.</summary>
        public List<ItemRevision> GetItemRevisionHistory(ItemRevision revision)
        {
            return Items.GetItemHistoryByItemMasterId(revision.MasterID).Select(i => new ItemRevision(i)).ToList();
        }

        /// <summary>The latest iteration of the item's revision with the numbers given; null when there is none.</summary>
        public ItemRevision GetItemByItemNumberAndRevisionNumber(string itemNumber, string revisionNumber)
        {
            Func<long, string, SearchCondition> exactly = (property, text) => new SearchCondition
            {
                PropertyDefinitionID = property, SearchOperator = (long)SearchCondition.SearchOperatorType.Equals, SearchText = text,
                PropSearchType = SearchCondition.PropertySearchType.SingleProperty
            };
            return GetItemRevisionsByPropertySearchConditions(new List<SearchCondition> { exactly(ItemNumber, itemNumber), exactly(RevNumber, revisionNumber) }, false, null)
                .FirstOrDefault();
        }

        /// <summary>
        /// The item revisions that meet every condition: the latest iteration of each item, or
        /// with latestOnly false of each revision. The server searches and sorts; a condition on
        /// the effectivity keeps the revisions whose effectivity is the condition's text.
        /// </summary>
        public List<ItemRevision> GetItemRevisionsByPropertySearchConditions(List<SearchCondition> conditions, bool latestOnly, List<PropertySortDefinition> sorts)
        {
            List<SearchCondition> effectivity = conditions.Where(c => c.PropertyDefinitionID == EffectivityId && c.PropSearchType != SearchCondition.PropertySearchType.AllProperties).ToList();
            WS.SrchSort[] order = (sorts ?? new List<PropertySortDefinition>()).Where(s => s.Property.Id != EffectivityId)
                .Select(s => new WS.SrchSort { PropDefId = s.Property.Id, SortAsc = s.Ascending }).ToArray();
            List<ItemRevision> revisions = Items.FindItemsBySearchConditions(conditions.Except(effectivity).Select(c => c.ToWebService()).ToArray(), order, latestOnly)
                .Select(i => new ItemRevision(i)).ToList();
            if (effectivity.Count == 0 || revisions.Count == 0)
                return revisions;
            Dictionary<long, string> names = GetItemEffectivityListByItemIds(revisions.Select(r => r.IterationID).ToArray())
                .ToDictionary(e => e.ItemIterationID, e => GetEffectivityName(e.Effectivity));
            return revisions.Where(r => effectivity.All(c => string.Equals(names[r.IterationID], c.SearchText, StringComparison.CurrentCultureIgnoreCase))).ToList();
        }

        public LifeCycleControlledEffectivity GetItemEffectivityByItemId(long iterationId)
        {
            return GetItemEffectivityListByItemIds(new[] { iterationId })[0].Effectivity;
        }

        public List<ItemsAndEffectivity> GetItemEffectivityListByItemIds(long[] iterationIds)
        {
            string[] effectivities = Items.GetItemEffectivities(iterationIds);
            return iterationIds.Select((id, n) => new ItemsAndEffectivity(id, (LifeCycleControlledEffectivity)Enum.Parse(typeof(LifeCycleControlledEffectivity), effectivities[n]))).ToList();
        }

        /// <summary>The name of an effectivity, as the site shows it.</summary>
        public string GetEffectivityName(LifeCycleControlledEffectivity effectivity)
        {
            string key = effectivity == LifeCycleControlledEffectivity.Superceded ? "SUPERSEDED" : effectivity.ToString().ToUpperInvariant();
            return Application.ResourceUtil.ResourceUtility.GetString("IDS_EFFECTIVITY_" + key);
        }

        /// <summary>The file versions the iteration links by design (its primary file and the others), each with its version number.</summary>
        public List<ItemFileLink> GetItemFileLinks(long iterationId)
        {
            return GetItemRevisionByItemIterationId(iterationId).GetFileAssociations(FileAssociation.AssociationType.DESIGN)
                .Select(a => new ItemFileLink(a.FileIterationID, a.FileName, m_connection.WebServiceManager.DocumentService.GetFileById(a.FileIterationID).VerNum.ToString(), a.FileLinkType))
                .ToList();
        }

        /// <summary>The file versions attached to the iteration.</summary>
        public List<PinnedAttachment> GetItemIterationAttachments(long iterationId)
        {
            return GetItemRevisionByItemIterationId(iterationId).GetFileAssociations(FileAssociation.AssociationType.Attachment)
                .Select(a => new PinnedAttachment(a.FileIterationID)).ToList();
        }

        /// <summary>
        /// The links around a revision, as of now. A view of its BOM (UNLOCKED or ShowBOM) reads
        /// the BOM: every level, or FIRSTLEVEL the first, or PARTLIST the parts list; REFDES makes
        /// a row of each reference designator. Other options read where the item is used, all the
        /// way up.
        /// </summary>
        public BOMLinkAndRevisions GetAllLinkAndRevisions(ItemRevision revision, ViewOptions options)
        {
            if ((options & (ViewOptions.UNLOCKED | ViewOptions.ShowBOM)) == 0)
                return BOMLinkAndRevisions.FromWebService(Items.GetItemWhereUsedByItemId(revision.IterationID, true), revision.IterationID, null, false);
            WS.ItemBOM bom = Items.GetItemBOMByItemIdAndDate(revision.IterationID, DateTime.Now, (options & ViewOptions.FIRSTLEVEL) == 0);
            WS.RefDes[] designators = Items.GetReferenceDesignatorsByItemIds(bom.ItemRevArray.Select(i => i.Id).ToArray());
            if ((options & ViewOptions.PARTLIST) != 0)
                bom = PartsList(bom, revision.IterationID, ref designators);
            return BOMLinkAndRevisions.FromWebService(bom, revision.IterationID, designators, (options & ViewOptions.REFDES) != 0);
        }

        /// <summary>
        /// The parts list of a BOM: each item at its bottom (one without a BOM of its own) linked
        /// straight from the root, with how many of it the root uses in all; the designators of the
        /// links to a part become the designators of its link.
        /// </summary>
        private static WS.ItemBOM PartsList(WS.ItemBOM bom, long rootId, ref WS.RefDes[] designators)
        {
            ILookup<long, WS.ItemAssoc> children = (bom.ItemAssocArray ?? new WS.ItemAssoc[0]).ToLookup(l => l.ParItemId);
            var parts = new List<WS.ItemAssoc>();
            var partOfLink = new Dictionary<long, WS.ItemAssoc>();
            Action<long, double, HashSet<long>> walk = null;
            walk = (parent, quantity, path) =>
            {
                foreach (WS.ItemAssoc link in children[parent].Where(l => !path.Contains(l.CldItemId)))
                {
                    if (children[link.CldItemId].Any())
                    {
                        walk(link.CldItemId, quantity * link.Quant, new HashSet<long>(path) { link.CldItemId });
                        continue;
                    }
                    WS.ItemAssoc part = parts.FirstOrDefault(p => p.CldItemId == link.CldItemId);
                    if (part == null)
                        parts.Add(part = new WS.ItemAssoc { Id = link.Id, ParItemId = rootId, CldItemId = link.CldItemId, BOMOrder = parts.Count + 1, IsStatic = link.IsStatic, Units = link.Units });
                    part.Quant += quantity * link.Quant;
                    partOfLink[link.Id] = part;
                }
            };
            walk(rootId, 1, new HashSet<long> { rootId });
            designators = designators.Where(d => partOfLink.ContainsKey(d.BomLinkId))
                .Select(d => new WS.RefDes { Id = d.Id, BomLinkId = partOfLink[d.BomLinkId].Id, Props = d.Props }).ToArray();
            return new WS.ItemBOM { ItemRevArray = bom.ItemRevArray.Where(i => i.Id == rootId || parts.Any(p => p.CldItemId == i.Id)).ToArray(), ItemAssocArray = parts.ToArray() };
        }

        /// <summary>
        /// The watermark that the item's lifecycle state asks for on the DWF of a file the item
        /// links or has attached (no text when the state has none); another file is refused.
        /// </summary>
        public WatermarkUtil.WMParameters GetDocumentDWFWatermarkByItemIdAndFileId(long itemId, long fileId)
        {
            ItemRevision revision = GetItemRevisionByItemIterationId(itemId);
            WS.DocumentService documents = m_connection.WebServiceManager.DocumentService;
            long masterId = documents.GetFileById(fileId).MasterId;
            bool linked = revision.GetFileAssociations(FileAssociation.AssociationType.DESIGN).Concat(revision.GetFileAssociations(FileAssociation.AssociationType.Attachment))
                .Any(a => documents.GetFileById(a.FileIterationID).MasterId == masterId);
            if (!linked)
                throw new ExplorerException((int)ItemExCode.ITEM_FILEATTACHMENT_INVALIDFILEITERATIONID);
            WS.WatermarkingParameter watermark = Items.GetAllDWFWatermarkDefinitions().FirstOrDefault(w => w.LfCycStateId == revision.LifecycleID);
            return new WatermarkUtil.WMParameters { Text = watermark != null ? watermark.Text : null };
        }

        /// <summary>The server's values of the properties given of the item iterations given, with the effectivity when asked for.</summary>
        public List<WebPropertyItem> GetPropertyItems(List<long> iterationIds, List<long> propertyDefinitionIds)
        {
            if (iterationIds.Count == 0 || propertyDefinitionIds.Count == 0)
                return new List<WebPropertyItem>();
            List<WebPropertyItem> items = m_connection.WebServiceManager.PropertyService.GetProperties(ItemClass, iterationIds.ToArray(), propertyDefinitionIds.Where(id => id > 0).ToArray())
                .Select(p => new WebPropertyItem(p.EntityId, p.PropDefId, p.Val)).ToList();
            if (propertyDefinitionIds.Contains(EffectivityId))
                items.AddRange(GetItemEffectivityListByItemIds(iterationIds.Distinct().ToArray()).Select(e => new WebPropertyItem(e.ItemIterationID, EffectivityId, GetEffectivityName(e.Effectivity))));
            return items;
        }

        /// <summary>The same values, by item iteration.</summary>
        public Dictionary<long, List<WebPropertyItem>> GetPropertyItemsDictionary(List<long> iterationIds, List<long> propertyDefinitionIds)
        {
            return WebPropertyItem.ByObject(iterationIds, GetPropertyItems(iterationIds, propertyDefinitionIds));
        }

        /// <summary>The values of the reference designator properties given of the designators given, by designator.</summary>
        public Dictionary<long, List<WebPropertyItem>> GetRefDesPropertyItems(List<long> refDesIds, List<long> propertyDefinitionIds)
        {
            return Items.GetReferenceDesignatorsByIds(refDesIds.Distinct().ToArray()).ToDictionary(r => r.Id, r => (r.Props ?? new WS.PropInst[0])
                .Where(p => propertyDefinitionIds.Contains(p.PropDefId)).Select(p => new WebPropertyItem(r.Id, p.PropDefId, p.Val)).ToList());
        }
    }
}
