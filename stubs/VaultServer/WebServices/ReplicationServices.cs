// Stand-in for the vault server: its replication service, over the workgroups and the ownership
// of items and files kept in the store (see Server/ReplicationStore.cs).
using System;
using System.Collections.Generic;
using System.Linq;

using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    public enum ReplicationState
    {
        /// <summary>The workgroup replicates and owns what it owns.</summary>
        ACTIVE,
        /// <summary>The workgroup's copy of the vault is still being set up from another's.</summary>
        SEED
    }

    /// <summary>A replication workgroup: a site, or sites, with its own copy of the vault.</summary>
    public class Wkgrp
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public ReplicationState ReplState { get; set; }
    }

    /// <summary>Who owns an entity (an item's or file's master) and until when its lease runs.</summary>
    public class EntOwn
    {
        public long EntId { get; set; }
        public long WkgrpId { get; set; }
        public DateTime ExpDate { get; set; }
        /// <summary>Whether the lease has expired.</summary>
        public bool IsExp { get; set; }
    }

    public class LongArray
    {
        public long[] Items { get; set; }
    }

    /// <summary>What became of one entity of an ownership transfer; ErrorParam goes into the error code's text.</summary>
    public class XferStatus
    {
        public long EntId { get; set; }
        public bool IsSuccess { get; set; }
        public long ErrorCode { get; set; }
        public string ErrorParam { get; set; }
    }

    public partial class ReplicationService
    {
        /// <summary>The workgroup of this server's site.</summary>
        public Wkgrp GetLocalWorkgroup()
        {
            return (Wkgrp)Invoke("GetLocalWorkgroup", new object[0], () => Call((data, session) =>
                new object[] { ToWkgrp(ReplicationStore.Local(data)) }))[0];
        }

        public Wkgrp[] GetAllWorkgroups()
        {
            return (Wkgrp[])Invoke("GetAllWorkgroups", new object[0], () => Call((data, session) =>
                new object[] { ReplicationStore.Workgroups(data).Select(ToWkgrp).ToArray() }))[0];
        }

        /// <summary>The owners of the items and files given (by master id); ids of no entity of the session's vault are left out.</summary>
        public EntOwn[] GetOwnershipByEntityId(long[] entityIds)
        {
            return (EntOwn[])Invoke("GetOwnershipByEntityId", new object[] { entityIds }, () => Call((data, session) =>
                new object[] { entityIds.Distinct().Where(id => ReplicationStore.EntityName(data, session, id) != null)
                    .Select(id => ReplicationStore.Owner(data, id))
                    .Select(o => new EntOwn { EntId = o.EntityId, WkgrpId = o.WorkgroupId, ExpDate = o.Expires, IsExp = o.Expires <= DateTime.Now }).ToArray() }))[0];
        }

        /// <summary>
        /// Leases each group of entities to the workgroup for so many minutes, a group as a whole:
        /// when one of its entities cannot be handed on (there is no such entity, or another
        /// workgroup's lease on it has not expired), none of the group is. A status per entity.
        /// </summary>
        public XferStatus[] TransferEntityGroupOwnership(long wkgrpId, LongArray[] entityGroups, int leaseMinutes)
        {
            return (XferStatus[])Invoke("TransferEntityGroupOwnership", new object[] { wkgrpId, entityGroups, leaseMinutes }, () => Call((data, session) =>
            {
                if (!ReplicationStore.Workgroups(data).Any(w => w.Id == wkgrpId))
                    throw ServerFault.Create(ServerFault.NotFound, "There is no workgroup " + wkgrpId + ".");
                DateTime expires = DateTime.Now.AddMinutes(leaseMinutes);
                var statuses = new List<XferStatus>();
                foreach (LongArray group in entityGroups)
                {
                    var groupStatuses = group.Items.Select(id => Check(data, session, id)).ToList();
                    XferStatus failed = groupStatuses.FirstOrDefault(s => !s.IsSuccess);
                    foreach (XferStatus status in groupStatuses)
                    {
                        if (failed == null)
                            ReplicationStore.Lease(data, status.EntId, wkgrpId, expires);
                        else if (status.IsSuccess)
                        {
                            status.IsSuccess = false;
                            status.ErrorCode = ServerFault.NotTransferredWithGroup;
                            status.ErrorParam = ReplicationStore.EntityName(data, session, failed.EntId) ?? failed.EntId.ToString();
                        }
                    }
                    statuses.AddRange(groupStatuses);
                }
                return new object[] { statuses.ToArray() };
            }))[0];
        }

        /// <summary>Whether the local workgroup may hand the entity on; if not, why.</summary>
        private static XferStatus Check(VaultData data, SessionRecord session, long entityId)
        {
            var status = new XferStatus { EntId = entityId, IsSuccess = true };
            if (ReplicationStore.EntityName(data, session, entityId) == null)
            {
                status.IsSuccess = false;
                status.ErrorCode = ServerFault.NotFound;
                status.ErrorParam = entityId.ToString();
                return status;
            }
            OwnershipRecord owner = ReplicationStore.Owner(data, entityId);
            if (!ReplicationStore.CanTransfer(data, owner))
            {
                status.IsSuccess = false;
                status.ErrorCode = ServerFault.OwnedByAnotherWorkgroup;
                status.ErrorParam = ReplicationStore.Workgroups(data).First(w => w.Id == owner.WorkgroupId).Name;
            }
            return status;
        }

        private static Wkgrp ToWkgrp(WorkgroupRecord workgroup)
        {
            return new Wkgrp { Id = workgroup.Id, Name = workgroup.Name, ReplState = workgroup.State };
        }
    }
}
