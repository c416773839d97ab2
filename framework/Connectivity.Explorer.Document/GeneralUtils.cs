using System.Linq;

using Connectivity.Application.VaultBase;
using Connectivity.Proxies.Replication;
using Connectivity.Proxies.Utils;

namespace Connectivity.Explorer.Document
{
    public static class GeneralUtils
    {
        /// <summary>Whether this site's workgroup owns every one of the entities (by master id).</summary>
        public static bool IsLocalOwned(long[] entityMasterIds)
        {
            long local = VaultExplorerAppBase.Instance.LocalWorkgroup.Id;
            return ReplicationServiceMethods.GetOwnershipByEntityId(CommonProxyInfo.Instance.SecurityContext, entityMasterIds).All(o => o.WkgrpId == local);
        }
    }
}
