using Autodesk.Connectivity.WebServices;
using Connectivity.Application.VaultBase;
using Connectivity.Proxies.Utils;

namespace Connectivity.Proxies.Replication
{
    /// <summary>The replication service's calls, made for the user and session of a security context.</summary>
    public static class ReplicationServiceMethods
    {
        public static Wkgrp GetLocalWorkgroup(SecurityContext context)
        {
            return Service(context).GetLocalWorkgroup();
        }

        public static Wkgrp[] GetAllWorkgroups(SecurityContext context)
        {
            return Service(context).GetAllWorkgroups();
        }

        /// <summary>The owners of the entities given by their master ids.</summary>
        public static EntOwn[] GetOwnershipByEntityId(SecurityContext context, long[] entityIds)
        {
            return Service(context).GetOwnershipByEntityId(entityIds);
        }

        /// <summary>Leases each group of entities, as a whole, to the workgroup for so many minutes; a status per entity.</summary>
        public static XferStatus[] TransferEntityGroupOwnership(SecurityContext context, long workgroupId, LongArray[] entityGroups, int minutes)
        {
            return Service(context).TransferEntityGroupOwnership(workgroupId, entityGroups, minutes);
        }

        /// <summary>A proxy of the server signed in to, calling with the context's ticket.</summary>
        private static ReplicationService Service(SecurityContext context)
        {
            var service = new ReplicationService { SecurityHeaderValue = new Autodesk.Connectivity.WebServices.ReplicationSvc.SecurityHeader { Ticket = context.Ticket, UserId = context.UserID } };
            ServiceExtension.InitializeService(service, ConnectionManager.Instance.Connection.Server);
            return service;
        }
    }
}
