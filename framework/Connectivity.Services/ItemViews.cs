using System;
using System.Collections.Generic;
using System.Linq;

using Connectivity.Services.LifeCyclesAndRevisions;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Services.Item
{
    /// <summary>The item lifecycle states of a fresh server, by their ids.</summary>
    public enum LifeCycleState
    {
        LFS_WORK_IN_PROGRESS = 0,
        LFS_IN_REVIEW = 1,
        LFS_RELEASED = 2,
        LFS_OBSOLETE = 3
    }

    /// <summary>
    /// A condition of a search for item revisions: the value of a property (or of any property)
    /// compared with a text by one of the server's search operators.
    /// </summary>
    public class SearchCondition
    {
        /// <summary>Search operators of the server, by their codes.</summary>
        public enum SearchOperatorType
        {
            Contains = 1,
            Equals = 3
        }

        /// <summary>The same operators, named as the database compares.</summary>
        public enum DatabaseOperator
        {
            OP_IS = 3,
            OP_LE = 7
        }

        /// <summary>Where the value is looked for: one property (a base one or not), or every property.</summary>
        public enum PropertySearchType
        {
            SingleProperty,
            SingleBaseProperty,
            AllProperties
        }

        public long PropertyDefinitionID { get; set; }
        public long SearchOperator { get; set; }
        public string SearchText { get; set; }
        public PropertySearchType PropSearchType { get; set; }

        /// <summary>The condition as the server's search takes it.</summary>
        public WS.SrchCond ToWebService()
        {
            return new WS.SrchCond
            {
                PropDefId = PropertyDefinitionID, SrchOper = SearchOperator, SrchTxt = SearchText,
                PropTyp = PropSearchType == PropertySearchType.AllProperties ? "AllProperties" : "SingleProperty"
            };
        }
    }

    /// <summary>A file version an item iteration links by design (its primary file and the others).</summary>
    public class ItemFileLink
    {
        public ItemFileLink(long fileIterationId, string fileName, string fileVersion, ItemFileLinkType type)
        {
            FileIterationID = fileIterationId;
            FileName = fileName;
            FileVersion = fileVersion;
            Type = type;
        }

        /// <summary>A link as the server has it, marked cloaked when the user may not see the file.</summary>
        internal ItemFileLink(WS.ItemFileAssoc link)
            : this(link.CldFileId, link.FileName, string.Empty, FileAssociation.FromWebService(link).FileLinkType)
        {
            FileCloaked = link.Cloaked;
        }

        public long FileIterationID { get; private set; }
        public string FileName { get; private set; }
        public string FileVersion { get; private set; }
        public ItemFileLinkType Type { get; private set; }

        /// <summary>Whether the user may not see the file.</summary>
        public bool FileCloaked { get; private set; }
    }

    /// <summary>A file version attached to an item iteration.</summary>
    public class PinnedAttachment
    {
        public PinnedAttachment(long fileIterationId)
        {
            FileIterationID = fileIterationId;
        }

        public long FileIterationID { get; private set; }
    }

    public class ItemsAndEffectivity
    {
        public ItemsAndEffectivity(long itemIterationId, LifeCycleControlledEffectivity effectivity)
        {
            ItemIterationID = itemIterationId;
            Effectivity = effectivity;
        }

        public long ItemIterationID { get; private set; }
        public LifeCycleControlledEffectivity Effectivity { get; private set; }
    }

    /// <summary>
    /// An occurrence of an item in a BOM: a link from the occurrence of its parent, numbered
    /// (DetailId) by its place in the parent's BOM.
    /// </summary>
    public class BOMOccurrence
    {
        public BOMOccurrence(long occurrenceId, long parentOccurrenceId, long childMasterId, string detailId)
        {
            OccurrenceId = occurrenceId;
            ParentOccurrenceId = parentOccurrenceId;
            ChildMasterID = childMasterId;
            DetailId = detailId;
        }

        public long OccurrenceId { get; private set; }
        public long ParentOccurrenceId { get; private set; }
        public long ChildMasterID { get; private set; }
        public string DetailId { get; private set; }
    }

    public partial class ItemIterationDependency
    {
        /// <summary>How many of the child the parent uses.</summary>
        public double Usage
        {
            get { return Quantity; }
        }

        /// <summary>The reference designator the link stands for; 0 for the link as a whole.</summary>
        public long RefDesIterationID { get; internal set; }
    }

    public partial class BOMLinkAndRevisions
    {
        private readonly List<BOMOccurrence> m_occurrences = new List<BOMOccurrence>();

        /// <summary>Whether links of the BOM have reference designators.</summary>
        public bool RefDesAvailable { get; private set; }

        public List<ItemRevision> GetItemRevisions()
        {
            return m_revisions;
        }

        public List<ItemIterationDependency> GetItemIterationDependencies()
        {
            return m_links;
        }

        public List<BOMOccurrence> GetOccurrences()
        {
            return m_occurrences;
        }

        /// <summary>
        /// A BOM the server returned, reached from the iteration given, with the reference
        /// designators of its links; byDesignator makes a link that has designators one link (of
        /// quantity 1) per designator, and one more of the rest of its quantity if there is any.
        /// </summary>
        public static BOMLinkAndRevisions FromWebService(WS.ItemBOM bom, long rootItemIterationId, WS.RefDes[] designators, bool byDesignator)
        {
            var result = new BOMLinkAndRevisions(bom);
            WS.ItemAssoc[] links = bom.ItemAssocArray ?? new WS.ItemAssoc[0];
            designators = designators ?? new WS.RefDes[0];
            result.RefDesAvailable = designators.Any(d => links.Any(l => l.Id == d.BomLinkId));
            if (byDesignator)
            {
                result.m_links.Clear();
                foreach (WS.ItemAssoc link in links)
                {
                    WS.RefDes[] own = designators.Where(d => d.BomLinkId == link.Id).ToArray();
                    if (link.Quant > own.Length)
                        result.m_links.Add(new ItemIterationDependency(own.Length == 0 ? link : new WS.ItemAssoc
                        {
                            Id = link.Id, ParItemId = link.ParItemId, CldItemId = link.CldItemId, Quant = link.Quant - own.Length, BOMOrder = link.BOMOrder, IsStatic = link.IsStatic, Units = link.Units
                        }));
                    foreach (WS.RefDes designator in own)
                    {
                        var one = new WS.ItemAssoc { Id = link.Id, ParItemId = link.ParItemId, CldItemId = link.CldItemId, Quant = 1, BOMOrder = link.BOMOrder, IsStatic = link.IsStatic, Units = link.Units };
                        result.m_links.Add(new ItemIterationDependency(one) { RefDesIterationID = designator.Id });
                    }
                }
            }

            Func<long, long> master = iterationId => result.m_revisions.Where(r => r.IterationID == iterationId).Select(r => r.MasterID).FirstOrDefault();
            result.m_occurrences.Add(new BOMOccurrence(0, -1, master(rootItemIterationId), "-"));
            foreach (WS.ItemAssoc link in links)
            {
                WS.ItemAssoc parent = links.FirstOrDefault(l => l.CldItemId == link.ParItemId);
                result.m_occurrences.Add(new BOMOccurrence(link.Id, parent != null ? parent.Id : 0, master(link.CldItemId), link.BOMOrder.ToString()));
            }
            return result;
        }
    }
}
