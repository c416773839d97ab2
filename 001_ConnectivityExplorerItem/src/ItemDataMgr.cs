using System;
using System.Collections.Generic;
using System.Linq;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Foundation.Requests;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The item module's data: it creates, edits, commits and deletes item iterations through the
    /// item services and keeps the revisions it has read, so that views and forms share them.
    /// </summary>
    public class ItemDataMgr : IExplorerDataModel
    {
        private static ItemDataMgr s_instance;
        private readonly ItemRevisionMgr m_revisions = new ItemRevisionMgr();
        private List<LifeCycleDefinition> m_lifeCycleDefinitions;
        private bool m_tipsRead;

        public static ItemDataMgr Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new ItemDataMgr();
                return s_instance;
            }
        }

        public static bool InstanceExists
        {
            get { return s_instance != null; }
        }

        /// <summary>A new item of the category given: its first iteration, uncommitted until UpdateItem.</summary>
        public ItemRevision CreateItemRevision(long categoryId)
        {
            ItemRevision itemRevision = ItemServices.Instance.AddItemRevision(categoryId);
            m_revisions.Add(itemRevision, true);
            return itemRevision;
        }

        /// <summary>A new iteration of the revision for this user to edit, uncommitted until UpdateItem.</summary>
        public ItemRevision EditItemRevision(ItemRevision itemRevision)
        {
            ItemRevision editing = ItemServices.Instance.EditItemRevision(itemRevision);
            m_revisions.Add(editing, true);
            return editing;
        }

        /// <summary>
        /// Stores an uncommitted iteration: its user-defined values, then its own values, and
        /// commits it; the explorer object then holds the committed iteration.
        /// </summary>
        public void UpdateItem(ItemRevisionExplorerObject itemRevision)
        {
            List<ItemProperty> properties = itemRevision.UDPs.GetPropertyList();
            if (properties.Count > 0)
            {
                ConnectionManager.Instance.Connection.WebServiceManager.ItemService.UpdateItemProperties(
                    new[] { itemRevision.ItemRevision.IterationID },
                    properties.Select(p => p.PropertyItem.PropertyDefinitionID).ToArray(),
                    properties.Select(p => p.PropertyItem.Value).ToArray());
            }
            itemRevision.ItemRevision = Commit(new List<ItemRevision> { itemRevision.ItemRevision })[0];
        }

        /// <summary>Commits uncommitted iterations with their own values.</summary>
        public void UpdateItems(List<ItemRevision> itemRevisions)
        {
            Commit(itemRevisions);
        }

        private List<ItemRevision> Commit(List<ItemRevision> itemRevisions)
        {
            List<ItemRevision> committed = ItemServices.Instance.UpdateAndCommitItemRevisions(itemRevisions);
            m_revisions.Remove(itemRevisions);
            m_revisions.Add(committed, true);
            return committed;
        }

        /// <summary>
        /// Gives the iterations this user edits of the revisions given their effective and expire
        /// dates (start[n] and end[n] for revision n) and, with commit, stores them.
        /// </summary>
        public List<ItemRevision> UpdateItemEffectivities(List<long> revisionIds, List<DateTime> effectStartDates, List<DateTime> effectEndDates, bool commit)
        {
            var editing = new List<ItemRevision>();
            for (int n = 0; n < revisionIds.Count; n++)
            {
                ItemRevision itemRevision = m_revisions.GetAllItemRevisionList().Where(r => r.RevisionID == revisionIds[n] && !r.Committed).OrderByDescending(r => r.IterationID).First();
                itemRevision.EffectStartDate = effectStartDates[n];
                itemRevision.EffectEndDate = effectEndDates[n];
                editing.Add(itemRevision);
            }
            return commit ? Commit(editing) : editing;
        }

        /// <summary>Deletes an uncommitted iteration, as a cancelled create or edit does.</summary>
        public void DeleteItemIteration(ItemRevision itemRevision)
        {
            DeleteItemIterations(new List<ItemRevision> { itemRevision });
        }

        public void DeleteItemIterations(List<ItemRevision> itemRevisions)
        {
            ItemServices.Instance.DeleteItemIterations(itemRevisions);
            // the cache forgets the items' latest revisions with them: the committed ones it
            // still holds become the tips again, the others are read again
            m_revisions.Remove(itemRevisions);
            m_revisions.SyncTipItemRevisions();
            m_tipsRead = false;
        }

        /// <summary>Whether the iteration is the item's latest, by the cache or, with queryServer, by the server.</summary>
        public bool IsLatestVersion(ItemRevision itemRevision, bool queryServer)
        {
            ItemRevision tip = queryServer ? ItemServices.Instance.GetTipItemRevision(itemRevision.MasterID) : m_revisions.GetTipItemRevision(itemRevision.MasterID);
            return tip == null || tip.IterationID <= itemRevision.IterationID;
        }

        public void AddItemRevisionToCache(ItemRevision itemRevision)
        {
            AddItemRevisionToCache(itemRevision, false);
        }

        public void AddItemRevisionToCache(ItemRevision itemRevision, bool replace)
        {
            m_revisions.Add(itemRevision, replace);
        }

        /// <summary>Replaces what the cache holds of the item with the server's latest iteration.</summary>
        public void SyncToServerTip(ItemRevision itemRevision)
        {
            ItemRevision tip = ItemServices.Instance.GetTipItemRevision(itemRevision.MasterID);
            m_revisions.Remove(itemRevision);
            m_revisions.Add(tip, true);
        }

        /// <summary>
        /// The latest revisions of the vault's items (an iteration this user edits counts), by
        /// number; read from the server once until Refresh.
        /// </summary>
        public List<ItemRevision> GetTipItemRevisions()
        {
            if (!m_tipsRead)
            {
                m_revisions.SetTipItemRevisionList(ItemServices.Instance.GetTipItemRevisions());
                m_tipsRead = true;
            }
            return m_revisions.GetTipItemRevisionList().OrderBy(r => r.ItemNumber, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>Forgets every revision read, so that they are read from the server again.</summary>
        public void Refresh()
        {
            m_revisions.Clear();
            m_tipsRead = false;
        }

        public List<LifeCycleDefinition> GetLifeCycleDefinitions()
        {
            if (m_lifeCycleDefinitions == null)
                RefreshLifeCycleDefinition();
            return m_lifeCycleDefinitions;
        }

        public void RefreshLifeCycleDefinition()
        {
            m_lifeCycleDefinitions = ItemServices.Instance.GetLifeCycleDefinitions();
            ItemUI.RefreshLifeCycleCache();
        }

        public List<PropertyDefinition> GetAllItemPropertyDefinitions()
        {
            var request = new GetPropertyDefinitions("ITEM");
            RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
            return request.Result.Values.ToList();
        }
    }
}
