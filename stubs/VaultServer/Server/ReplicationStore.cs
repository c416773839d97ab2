// Stand-in for the vault server: its replication workgroups and who owns what. A fresh server is
// one workgroup, the local one, which owns every item and file; an entity handed to a workgroup
// is leased to it until a date, and once the lease has expired the local workgroup may hand it on
// again.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VaultServer
{
    public class WorkgroupRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string Name;
        /// <summary>Whether this is the workgroup of this server's site.</summary>
        [XmlAttribute] public bool IsLocal;
        [XmlAttribute] public Autodesk.Connectivity.WebServices.ReplicationState State;
    }

    /// <summary>An entity (an item's or a file's master) leased to a workgroup until a date.</summary>
    public class OwnershipRecord
    {
        [XmlAttribute] public long EntityId;
        [XmlAttribute] public long WorkgroupId;
        [XmlAttribute] public DateTime Expires;
    }

    internal static class ReplicationStore
    {
        /// <summary>The workgroups; a store that has no local one gets it.</summary>
        public static List<WorkgroupRecord> Workgroups(VaultData data)
        {
            if (!data.Workgroups.Any(w => w.IsLocal))
                data.Workgroups.Insert(0, new WorkgroupRecord { Id = data.NewId(), Name = "Default", IsLocal = true });
            return data.Workgroups;
        }

        public static WorkgroupRecord Local(VaultData data)
        {
            return Workgroups(data).First(w => w.IsLocal);
        }

        /// <summary>The name of an item (its number) or a file of the session's vault; null if there is no such entity.</summary>
        public static string EntityName(VaultData data, SessionRecord session, long entityId)
        {
            long vaultId = DocumentStore.VaultOf(data, session).Id;
            ItemRecord item = data.Items.FirstOrDefault(i => i.MasterId == entityId && i.VaultId == vaultId && i.Committed);
            if (item != null)
                return item.ItemNumber;
            FileMasterRecord file = data.FileMasters.FirstOrDefault(m => m.Id == entityId);
            if (file == null || !data.Folders.Any(f => f.Id == file.FolderId && f.VaultId == vaultId))
                return null;
            return DocumentStore.Latest(data, file.Id).Name;
        }

        /// <summary>Who owns an entity: its lease, or the local workgroup's unending one when it was never handed on.</summary>
        public static OwnershipRecord Owner(VaultData data, long entityId)
        {
            return data.Ownerships.FirstOrDefault(o => o.EntityId == entityId)
                ?? new OwnershipRecord { EntityId = entityId, WorkgroupId = Local(data).Id, Expires = DateTime.MaxValue };
        }

        /// <summary>Whether the local workgroup may hand the entity on: it owns it, or its owner's lease has expired.</summary>
        public static bool CanTransfer(VaultData data, OwnershipRecord owner)
        {
            return owner.WorkgroupId == Local(data).Id || owner.Expires <= DateTime.Now;
        }

        public static void Lease(VaultData data, long entityId, long workgroupId, DateTime expires)
        {
            data.Ownerships.RemoveAll(o => o.EntityId == entityId);
            data.Ownerships.Add(new OwnershipRecord { EntityId = entityId, WorkgroupId = workgroupId, Expires = expires });
        }
    }
}
