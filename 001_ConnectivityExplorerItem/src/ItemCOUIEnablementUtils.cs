using Connectivity.Services.Item;
using Connectivity.Explorer.Document;

using Autodesk.Connectivity.WebServices;
using Connectivity.Application.VaultBase;
namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Maps between the server's item and change order enablement switches and the client's
    /// ItemCOUIEnablement, keeping ItemCOUIEnablementCache in step.
    /// </summary>
    public static class ItemCOUIEnablementUtils
    {
        /// <summary>
        /// Get Item/CO Enablement Configuration settings from the server and propogate them to the existing in-memory database.
        /// </summary>
        /// <param name="persistState">If true the in-memory database will be updated with the latest server values.</param>
        public static void GetServerState(bool persistState)
        {
            ItemAndCOEnable serverState = ItemServices.Instance.GetEnablementConfiguration(); 
            ItemCOUIEnablementCache.Instance.UpdateCache(GetItemCOUIEnablement(serverState), persistState);
        }
        
        /// <summary>
        /// Update Item and CO Enablement Configuration Server settings.
        /// </summary>
        public static void Update(ItemCOUIEnablement itemCOUIEnablement)
        {
            ItemAndCOEnable serverState = UpdateServerState(itemCOUIEnablement);
            // The server is written before the cache, so if this call throws the local cache keeps
            // its old values.
            ItemServices.Instance.SetEnablementConfiguration(serverState);

            //Update the local cache to reflect the new server state.
            ItemCOUIEnablementCache.Instance.UpdateCache(GetItemCOUIEnablement(serverState), false);
        }
        
        private static ItemCOUIEnablement GetItemCOUIEnablement(ItemAndCOEnable serverState)
        {
            ItemCOUIEnablement itemCOUIEnablement = 
                new ItemCOUIEnablement()
                {
                    ItemEnabled = serverState.ItemEnable,
                    AllowItemOverride = serverState.ItemOverride,
                    COEnabled = serverState.ChangeOrderEnable,
                    AllowCOOverride = serverState.ChangeOrderOverride
                };

            return itemCOUIEnablement;

        }

        /// <summary>
        /// Copies all four switches; the names differ between the client type and the server type,
        /// so each is mapped field by field.
        /// </summary>
        private static ItemAndCOEnable UpdateServerState(ItemCOUIEnablement itemCOUIEnablement)
        {
            ItemAndCOEnable serverState = 
                new ItemAndCOEnable()
                {
                    ItemEnable = itemCOUIEnablement.ItemEnabled,
                    ItemOverride = itemCOUIEnablement.AllowItemOverride,
                    ChangeOrderEnable = itemCOUIEnablement.COEnabled,
                    ChangeOrderOverride = itemCOUIEnablement.AllowCOOverride
                };

            return serverState;
        }
    }
}
