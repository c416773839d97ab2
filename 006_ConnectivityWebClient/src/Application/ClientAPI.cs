/*
 * Declares grid provider contracts that return file lists or item revision lists, plus enums that
 * choose tree and file grid views.
 */
using System.Collections.Generic;

using Connectivity.Services.Item;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    public interface IFileGridProvider : IGridProvider
    {
        System.Collections.ArrayList GetFiles();
    }

    public interface IItemGridProvider : IGridProvider
    {
        List<ItemRevision> GetItems();
    }

    public enum TreeType
    {
        /// <summary>
        /// BOM and Leveragability are aliases for BomUses (value 0), so WhereUsed takes value 1.
        /// </summary>
        BomUses = 0,
        BOM = BomUses,
        Leveragability = BomUses,
        WhereUsed
    }

    public enum FileGridType
    {
        FileList = 0,
        FileHistory = 1
    }
}
