/*
 * Static helpers for items: collecting the file versions attached to an item iteration, building
 * thumbnail URLs, and building search conditions that the item gateway runs to find item
 * revisions. GetItemFilesIds is the shared step behind both attachment methods; it merges file
 * links and pinned attachments into one ID list. Searches use a contains-text condition over all
 * properties. Released-only searches add an equals condition on the state name, which is looked up
 * from the lifecycle ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Connectivity.WebClient.Framework;
using Connectivity.Services.Document;
using Connectivity.Services.Item;
using ExplorerException = Connectivity.WebClient.Framework.ExplorerException;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using static Connectivity.Services.Item.BOMLinkAndRevisions;
using Connectivity.Request.Foundation.Currency;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for ItemUtil
    /// </summary>
    public class ItemUtil
    {
        #region System Category Constants

        public static string ITEM_TYPE_PART_NAME = string.Empty;
        public static string ITEM_TYPE_ASSEMBLY_NAME = string.Empty;
        public static string ITEM_TYPE_DOCUMENT_NAME = string.Empty;
        public static string ITEM_TYPE_PURCHASED_NAME = string.Empty;
        public static string ITEM_TYPE_CENERAL_NAME = string.Empty;
        public static string ITEM_TYPE_PROCESS_NAME = string.Empty;
        public static string ITEM_TYPE_PRODUCT_NAME = string.Empty;
        public static string ITEM_TYPE_ELECTRICALPRJ_NAME = string.Empty;
        public static string ITEM_TYPE_ELECTRICAL_NAME = string.Empty;

        #endregion System Category Constants
        #region System Datasheet Constants

        /// <summary>
        /// The released ID feeds GetReleasedItemRevisionsByQuickSearch, which turns it into a state
        /// name.
        /// </summary>
        public const long LIFECYCLE_STATE_RELEASED_ID = 2;
        public const long LIFECYCLE_STATE_WIP_ID = 0;
        public const long LIFECYCLE_STATE_INREVIEW_ID = 1;
        public const long LIFECYCLE_STATE_OBSOLET_ID = 3;

        private const string cm_cache_itemPropDef = "ItemPropDefs";
        #endregion System Datasheet Constants

        public ItemUtil()
        {
        }

        public static List<FileVersion> GetAttachments(FileGateway fileGateway, ItemGateway itemGateway, long iterationId)
        {
            // This method and GetAttachmentCount each rebuild the ID list, so every call queries
            // the gateway for both links and pinned attachments.
            List<long> result = GetItemFilesIds(itemGateway, iterationId);
            // Skips the gateway call when the item has no files and returns a new empty list.
            if (result != null && result.Count > 0)
            {
                return fileGateway.GetFilesByVersionIds(result.ToArray());
            }
            return new List<FileVersion>();
        }

        /// <summary>
        /// Gets associated files of an item. Look up first in file_label_link table then
        /// in the pinned attachments table.
        /// </summary>
        /// <param name="iterationId"></param>
        /// <returns></returns>
        public static int GetAttachmentCount(ItemGateway itemGateway, long iterationId)
        {
            List<long> result = GetItemFilesIds(itemGateway, iterationId);
            if (result != null)
            {
                return result.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns a list that is never null: file-link IDs first, deduplicated among themselves,
        /// then pinned-attachment IDs. Example: links to 5, 5 and 7 plus a pinned 7 yield [5, 7,
        /// 7].
        /// </summary>
        private static List<long> GetItemFilesIds(ItemGateway itemGateway, long iterationId)
        {
            List<long> result = new List<long>();
            List<ItemFileLink> itemFileLinks = itemGateway.GetItemFileLinks(iterationId);

            //files representing properties as named: datasheet, V.P... and the Category are already attached as file_label links
            if (itemFileLinks != null && itemFileLinks.Count > 0)
            {
                int index;
                for (index = 0; index < itemFileLinks.Count; index++)
                {
                    // Contains is a linear scan, so building the list takes time quadratic in the
                    // number of links.
                    if (!result.Contains(itemFileLinks[index].FileIterationID))
                        result.Add(itemFileLinks[index].FileIterationID);
                }
            }

            //If there isn't any regular attachment and there aren't any properties as named:
            // datasheet, V.P... and the Category then the file will be in PinnedAttachments table
            List<PinnedAttachment> pinnedAttachments = itemGateway.GetItemIterationAttachments(iterationId);
            if (pinnedAttachments != null && pinnedAttachments.Count > 0)
            {
                // Pinned IDs are appended with no duplicate check against the link IDs.
                for (int index = 0; index < pinnedAttachments.Count; index++)
                {
                    result.Add(pinnedAttachments[index].FileIterationID);
                }
            }

            return result;
        }

        #region Thumbnail helpers
        /// <summary>
        /// The URL of the thumbnail image of the item with the id.
        /// </summary>
        /// <param name="itemId">Item ID.</param>
        /// <returns></returns>
        public static string GetThumbnailImage(long itemId)
        {
            return GetThumbnailImage(itemId, "ProductStream_32.png");
        }

        public static string GetThumbnailImage(long itemId, string defaultImg)
        {
            // Example: item 42 with the default image gives
            // GetImage.ashx?itemid=42&DefaultImg=ProductStream_32.png; the image name is inserted
            // unencoded.
            return "GetImage.ashx?itemid=" + itemId.ToString() + "&DefaultImg=" + defaultImg;
        }
        #endregion

        #region static queries to gateway
        public static string GetLifeCycleStateNameById(ItemGateway itemGateway, long id)
        {
            return itemGateway.GetLifeCycleDefById(id).Name; 
        }

        public static SearchCondition CreateLifeCycleSearchCondition(ItemGateway itemGateway, long lifeCycleId)
        {
            SearchCondition result = new SearchCondition();

            // The state is matched by its name text rather than by ID, so the condition depends on
            // the lifecycle definition's current name.
            result.PropertyDefinitionID = ItemGateway.State;
            result.SearchOperator = (long)SearchCondition.SearchOperatorType.Equals;
            result.SearchText = GetLifeCycleStateNameById(itemGateway, lifeCycleId);
            result.PropSearchType = SearchCondition.PropertySearchType.SingleBaseProperty;

            return result;
        }

        public static SearchCondition CreateQuickSearchCondition(string searchText)
        {
            SearchCondition result = new SearchCondition();
            // Uses the contains operator across all properties rather than a single one.
            result.SearchOperator = (long)SearchCondition.SearchOperatorType.Contains;
            result.SearchText = searchText;
            result.PropSearchType = SearchCondition.PropertySearchType.AllProperties;

            return result;
        }

        public static List<ItemRevision> GetItemRevisionsByQuickSearch(ItemGateway itemGateway, string searchText)
        {
            List<SearchCondition> searchConditions = new List<SearchCondition>(1);
            searchConditions.Add(CreateQuickSearchCondition(searchText));

            List<ItemRevision> resultsList = itemGateway.GetItemRevisionsByPropertySearchConditions(searchConditions, false, null);
            // A null result is treated as a failed search and raised as an ExplorerException; an
            // empty list is returned as a normal no-match.
            if (resultsList == null)
            {
                throw new ExplorerException((int)ItemExCode.Search);
            }

            return resultsList;
        }

        public static List<ItemRevision> GetReleasedItemRevisionsByQuickSearch(ItemGateway itemGateway, string searchText)
        {
            List<SearchCondition> searchConditions = new List<SearchCondition>(2);
            searchConditions.Add(CreateQuickSearchCondition(searchText));
            // Adds the released-state condition next to the text condition, at the cost of an
            // extra gateway lookup for the state name.
            searchConditions.Add(CreateLifeCycleSearchCondition(itemGateway, ItemUtil.LIFECYCLE_STATE_RELEASED_ID));

            List<ItemRevision> resultsList = itemGateway.GetItemRevisionsByPropertySearchConditions(searchConditions, false, null);
            if (resultsList == null)
            {
                throw new ExplorerException((int)ItemExCode.Search);
            }

            return resultsList;
        }

        public static ItemRevision GetItemRevisionByIterationID(long iterationID, ArrayList revisions)
        {
            // Returns null for a null or empty list, and also when no element has the iteration
            // ID; the first match wins.
            if (revisions == null || revisions.Count == 0)
            {
                return null;
            }

            for (int index = 0; index < revisions.Count; index++)
            {
	            // Every element must be an ItemRevision, since a failed cast leaves null and the
	            // next line dereferences it.
	            ItemRevision revision = revisions[index] as ItemRevision;
                if (revision.IterationID == iterationID)
	            {
		            return revision;
	            }
            }

            return null;

        }
        #endregion
    }
}
