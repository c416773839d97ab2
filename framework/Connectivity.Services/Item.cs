using System;

namespace Connectivity.Services.Item
{
    /// <summary>A revision of an item.</summary>
    public class ItemRevision
    {
        public long MasterID { get; set; }
        public long IterationID { get; set; }
        public string ItemNumber { get; set; }
        public string Revision { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        public long LifecycleID { get; set; }
        public DateTime EffectStartDate { get; set; }
        public DateTime EffectEndDate { get; set; }
    }

    /// <summary>The bill of materials of an item revision: the links to its children and their revisions.</summary>
    public class BOMLinkAndRevisions
    {
        /// <summary>What a view of a bill of materials shows.</summary>
        [Flags]
        public enum BOMViewEditOptions
        {
            ShowChildren = 1,
            ShowBOM = 2,
            CollapseBOMToRootPartOnlyIfItHasNoChildren = 4
        }
    }
}
