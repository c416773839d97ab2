/*
 * Turns the change orders that the signed-in vault's change-order web service returns for an item
 * master into ChangeOrderItemRevision objects. Each one wraps a ChangeOrder that copies the
 * server's id, number and state name. COServices is reached through its single static Instance and
 * reads ConnectionManager's connection on every call, so each call uses whatever connection is
 * current then.
 */
using System.Collections.Generic;
using System.Linq;

using Connectivity.Application.VaultBase;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Services.ChangeOrder
{
    public class ChangeOrder
    {
        internal ChangeOrder(WS.ChangeOrder changeOrder)
        {
            Id = changeOrder.Id;
            Number = changeOrder.Num;
            StateName = changeOrder.StateName;
        }

        public long Id { get; private set; }
        public string Number { get; private set; }
        public string StateName { get; private set; }
    }

    /// <summary>An item's place on a change order.</summary>
    public class ChangeOrderItemRevision
    {
        internal ChangeOrderItemRevision(ChangeOrder changeOrder)
        {
            ChangeOrder = changeOrder;
        }

        public ChangeOrder ChangeOrder { get; private set; }
    }

    /// <summary>The change-order services of the vault the application is signed in to.</summary>
    public class COServices
    {
        private static readonly COServices s_instance = new COServices();

        public static COServices Instance
        {
            get { return s_instance; }
        }

        /// <summary>The change orders that list the item, whatever their state.</summary>
        public List<ChangeOrderItemRevision> GetChangeOrderItemRevisionsByItemId(long itemMasterId)
        {
            // Each change order the server returns becomes one entry, in the server's order.
            return ConnectionManager.Instance.Connection.WebServiceManager.ChangeOrderService.GetChangeOrdersByItemMasterId(itemMasterId)
                .Select(c => new ChangeOrderItemRevision(new ChangeOrder(c))).ToList();
        }
    }
}
