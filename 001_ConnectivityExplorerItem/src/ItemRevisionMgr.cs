using System.Collections.Generic;

using Connectivity.Services.Item;
using Autodesk.Connectivity.WebServices;
using Connectivity.Services.Document;
using Connectivity.Explorer.Document;
using Connectivity.Application.VaultBase;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// This class is used to cache the item revisions to avoid calling web services many times while browsing between tabs.
    /// User can call the same web method to acquire the item revision object, and the item revision object is kept by this class.
    /// As a result, later, the same web method to acquire the same item revision object, instead of returning this object from server,
    /// it will return the one in cache which may be already modified by client.
    /// </summary>
    public class ItemRevisionMgr
    {
        // itemIterationID - item
        Dictionary<long, ItemRevision> m_itemRevisionList = new Dictionary<long, ItemRevision>();
        // masterId - item
        Dictionary<long, ItemRevision> m_tipItemRevisionList = new Dictionary<long, ItemRevision>();
        // masterId - all item revisions
        Dictionary<long, List<ItemRevision>> m_itemRevisionHistoryList = new Dictionary<long, List<ItemRevision>>();

        /// <summary>
        /// clear the cache
        /// </summary>
        internal void Clear()
        {
            m_itemRevisionList.Clear();
            m_tipItemRevisionList.Clear();
            m_itemRevisionHistoryList.Clear();
        }

        /// <summary>
        /// Check if the item has been cached already
        /// </summary>
        /// <param name="itemIterationId"> item iteration id</param>
        internal bool Exists(long itemIterationId)
        {
            return m_itemRevisionList.ContainsKey(itemIterationId);
        }

        /// <summary>
        /// Add an item revision into cache
        /// </summary>
        /// <param name="replace">If true, replace the existing item iteration in the cache with this one</param>
        internal void Add(ItemRevision itemRevision, bool replace)
        {
            if (replace)
                this.Remove(itemRevision);

            // Keeps the first object stored for an iteration id unless replace removed it, so
            // objects already handed out stay the same instances.
            if (!m_itemRevisionList.ContainsKey(itemRevision.IterationID))
            {
                m_itemRevisionList.Add(itemRevision.IterationID, itemRevision);
                // Runs only for newly stored revisions, so a duplicate add never changes the tip
                // map.
                UpdateTipItemRevisions(itemRevision);
            }
        }

        /// <summary>
        /// Add item revisions into cache
        /// </summary>
        internal void Add(List<ItemRevision> itemRevisionList, bool replace)
        {
            foreach (ItemRevision item in itemRevisionList)
            {
                this.Add(item, replace);
            }
        }

        /// <summary>
        /// Remove item revisions from cache
        /// </summary>
        internal void Remove(List<ItemRevision> itemRevisionList)
        {
            foreach (ItemRevision item in itemRevisionList)
            {
                Remove(item);
            }
        }

        /// <summary>
        /// Remove an item revision from cache
        /// </summary>
        internal void Remove(ItemRevision itemRevision)
        {
            m_itemRevisionList.Remove(itemRevision.IterationID);
            // Removing one revision also drops the whole cached history and tip for its master id,
            // so both are reloaded on next request.
            m_itemRevisionHistoryList.Remove(itemRevision.MasterID);
            m_tipItemRevisionList.Remove(itemRevision.MasterID);
        }

        /// <summary>
        /// Get an item revision based on item iteration id
        /// </summary>
        internal ItemRevision Get(long itemIterationId)
        {
            ItemRevision item = null;
            m_itemRevisionList.TryGetValue(itemIterationId, out item);
            return item;
        }

        internal List<ItemRevision> GetTipItemRevisionList()
        {
            // An empty tip map means tips were never loaded, so the server is queried once; later
            // calls return the cached tips without a server call.
            if (m_tipItemRevisionList.Count == 0)
            {
                List<ItemRevision> items = AcquireItemRevisions(ItemServices.Instance.GetTipItemRevisions());
                foreach (ItemRevision item in items)
                {
                    m_tipItemRevisionList.Add(item.MasterID, item);
                }
            }
            // Returns a copy, so callers can change the list without touching the cache.
            return new List<ItemRevision>(m_tipItemRevisionList.Values);
        }

        /// <summary>
        /// This gets all the item revisions in cache (not includeing any histories that not yet loaded)
        /// </summary>
        internal List<ItemRevision> GetAllItemRevisionList()
        {
            // The field is set at construction and Clear never nulls it, so in practice this
            // returns a list, possibly empty.
            if (m_itemRevisionList != null)
            {
                return new List<ItemRevision>(m_itemRevisionList.Values);
            }

            return null;
        }

        /// <summary>
        /// This will update cached tip item iterations based on this new list.
        /// </summary>
        internal void SetTipItemRevisionList(List<ItemRevision> tipItemRevisionList)
        {
            Add(tipItemRevisionList, false); // false means it won't replace the item in cache when it's already there
        }

        internal ItemRevision GetTipItemRevision(long masterId)
        {
            ItemRevision item = null;
            if (m_tipItemRevisionList.ContainsKey(masterId))
            {
                item = m_tipItemRevisionList[masterId];
            }
            else
            {
                // A null result from the server is returned as is and nothing is cached.
                item = ItemServices.Instance.GetTipItemRevision(masterId);
                if (item != null)
                    Add(item, false);
            }
            return item;
        }

        /// <summary>
        /// Sync Tip Item iterations to make sure it has the latest version of all items.
        /// </summary>
        internal void SyncTipItemRevisions()
        {
            // Does nothing until tips have been loaded, so a sync cannot create a partial tip list
            // that would stop GetTipItemRevisionList from querying the server.
            if (m_tipItemRevisionList.Count == 0)
                return;

            ItemRevision existTipItem = null;
            foreach (ItemRevision item in m_itemRevisionList.Values)
            {
                if (m_tipItemRevisionList.ContainsKey(item.MasterID))
                {
                    existTipItem = m_tipItemRevisionList[item.MasterID];
                    // A higher iteration id counts as newer; for example tip 12 stays when a
                    // cached iteration 10 is seen, but is replaced by 15.
                    if (existTipItem.IterationID >= item.IterationID)
                    {
                        continue;
                    }
                    else
                    {
                        m_tipItemRevisionList.Remove(item.MasterID);
                    }
                }
                m_tipItemRevisionList.Add(item.MasterID, item);
            }
        }

        /// <summary>
        /// This will acquire the item revision history of this item. The item revisions returned
        /// will be the same objects if it's still exist in cache
        /// </summary>
        internal List<ItemRevision> GetItemRevisionHistory(ItemRevision itemRevision)
        {
            return GetItemRevisionHistory(itemRevision, false);
        }

        /// <summary>
        /// Get the item revision history from cache. If cache doesn't have any items that master id as this one, it will query
        /// from the server and acquire the result.
        /// </summary>
        internal List<ItemRevision> GetItemRevisionHistory(ItemRevision itemRevision, bool forceQueryServer)
        {
            List<ItemRevision> history = null;
            // The server is queried when the history is not cached or a refresh is forced;
            // otherwise the cached list is used.
            if (!m_itemRevisionHistoryList.ContainsKey(itemRevision.MasterID) || forceQueryServer)
            {
                // Server results overwrite cache entries for the same iteration ids, so the
                // history holds the latest server objects.
                history = AcquireItemRevisions(ItemServices.Instance.GetItemRevisionHistory(itemRevision));
                if (m_itemRevisionHistoryList.ContainsKey(itemRevision.MasterID))
                {
                    m_itemRevisionHistoryList.Remove(itemRevision.MasterID);
                }
                // Copies the caller's LinkInfo onto the matching fresh object, since the server
                // copy of that iteration would otherwise replace it without it.
                if (itemRevision.LinkInfo != null)
                {
                    foreach (ItemRevision item in history)
                    {
                        if (item.IterationID == itemRevision.IterationID)
                            item.LinkInfo = itemRevision.LinkInfo;
                    }
                }

                m_itemRevisionHistoryList.Add(itemRevision.MasterID, history);
            }
            // Returns a copy of the cached list so callers cannot reorder or shrink the cached
            // history.
            return new List<ItemRevision>(m_itemRevisionHistoryList[itemRevision.MasterID]);
        }

        /// <summary>
        /// Get the item iteration history. This will return all the item object in cache with the same master id as this
        /// item revision, which means the history is just in cache, not what on the server.
        /// </summary>
        internal List<ItemRevision> GetItemIterationHistory(ItemRevision itemRevision)
        {
            // Built only from cached iterations, so iterations never loaded are absent and order
            // follows the dictionary.
            List<ItemRevision> history = new List<ItemRevision>();
            
            foreach (ItemRevision item in m_itemRevisionList.Values)
            {
                if (itemRevision.MasterID == item.MasterID)
                    history.Add(item);
            }

            return history;
        }

        /// <summary>
        /// When the item revision history has been already acquired, this can update/set the item revision history
        /// in cache to this new value
        /// </summary>
        /// <param name="itemRevision">one item from the history</param>
        /// <param name="history">All the item revisions of this item</param>
        internal void SetItemRevisionHistory(ItemRevision itemRevision, List<ItemRevision> history)
        {
            // Existing cache entries win over objects in the new history, since replace is false.
            Add(history, false);
            m_itemRevisionHistoryList.Remove(itemRevision.MasterID);
            m_itemRevisionHistoryList.Add(itemRevision.MasterID, history);
        }

        /// <summary>
        /// Update the tip item in cache
        /// </summary>
        internal void UpdateTipItemRevisions(ItemRevision itemRevision)
        {
            if (m_tipItemRevisionList.ContainsKey(itemRevision.MasterID))
            {
                ItemRevision existTipItem = m_tipItemRevisionList[itemRevision.MasterID];
                // Only a strictly higher iteration id replaces the tip; an equal or lower one
                // leaves it unchanged.
                if (itemRevision.IterationID > existTipItem.IterationID)
                {
                    m_tipItemRevisionList.Remove(itemRevision.MasterID);
                }
                else
                {
                    return;
                }
            }
            m_tipItemRevisionList.Add(itemRevision.MasterID, itemRevision);
        }

        /// <summary>
        /// Update the item history in cache
        /// </summary>
        internal void UpdateItemRevisionHistory(ItemRevision newItem)
        {
            // Histories not yet cached are left alone, so the next GetItemRevisionHistory loads
            // the full list from the server.
            if (m_itemRevisionHistoryList.ContainsKey(newItem.MasterID))
            {
                List<ItemRevision> history = m_itemRevisionHistoryList[newItem.MasterID];
                if (history.Count > 0)
                {
                    ItemRevision lastItem = history[history.Count-1];
                    // A new iteration of the same revision replaces the last entry, while a new
                    // revision is appended; this assumes the list ends with the latest revision.
                    if (newItem.RevisionID == lastItem.RevisionID)
                    {
                        history.Remove(lastItem);
                    }
                }
                history.Add(newItem);
            }
        }

        /// <summary>
        /// This will acquire item revisions, meaning this wlll add history into this cache, and make sure all the objects
        /// in the cache will always be the latest all the time.
        /// </summary>
        internal List<ItemRevision> AcquireItemRevisions(List<ItemRevision> itemRevisions)
        {
            foreach (ItemRevision item in itemRevisions)
            {
                // Indexer assignment overwrites any cached object with the same iteration id,
                // unlike Add, which keeps the old one.
                m_itemRevisionList[item.IterationID] = item;
            }
            return itemRevisions;
        }

        internal ItemRevision AcquireItemRevision(ItemRevision itemRevision)
        {
            // Unlike AcquireItemRevisions, an already cached object wins and is returned instead
            // of the argument.
            if (m_itemRevisionList.ContainsKey(itemRevision.IterationID))
            {
                return m_itemRevisionList[itemRevision.IterationID];
            }
            else
            {
                m_itemRevisionList.Add(itemRevision.IterationID, itemRevision);
            }
            return itemRevision;
        }
    }
}
