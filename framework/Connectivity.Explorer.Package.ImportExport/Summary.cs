using System.Collections;

using Connectivity.Services.Item;

namespace Connectivity.Explorer.Package.ImportExport.Objects
{
    /// <summary>What a wizard of the import and export did.</summary>
    public class Summary
    {
        public enum SummaryTypeEnum
        {
            ImportItems
        }

        public SummaryTypeEnum SummaryType { get; set; }

        /// <summary>The items the wizard stored (ItemRevision); null until it has stored any.</summary>
        public ICollection FinalItemInfo { get; set; }
    }

    /// <summary>A record of an import file: the item values it gives, what is wrong with it, and the item made of it.</summary>
    public class ItemImportRow
    {
        public ItemImportRow(int row)
        {
            Row = row;
        }

        /// <summary>The record's place in the file: 1 for the first after the header.</summary>
        public int Row { get; private set; }
        public string Number { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Units { get; set; }
        public string Category { get; set; }

        /// <summary>Why the record is not or was not imported; null when it is fine.</summary>
        public string Error { get; set; }

        /// <summary>The item stored from the record; null until it is.</summary>
        public ItemRevision Item { get; set; }
    }
}
