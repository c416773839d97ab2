using System.Collections.Generic;
using System.Linq;

using Connectivity.Application.VaultBase;
using Connectivity.Request.Foundation.Currency;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Services.Item
{
    /// <summary>A unit of measure: a base unit of its family, or so many of its family's base unit.</summary>
    public class UnitOfMeasure
    {
        public UnitOfMeasure()
        {
            // A new unit starts as a base unit: its base id is 0, and one of it is one base unit.
            ConversionFactor = 1;
        }

        internal UnitOfMeasure(WS.UnitOfMeasure unit)
        {
            Id = unit.Id;
            Name = unit.UnitName;
            Abbreviation = unit.Abbreviation;
            BaseUnitOfMeasureId = unit.BaseUofMId;
            ConversionFactor = unit.ConversionFactor;
        }

        public long Id { get; private set; }
        public string Name { get; set; }
        public string Abbreviation { get; set; }

        /// <summary>The family's base unit; the unit's own id for a base unit, 0 for a new base unit.</summary>
        public long BaseUnitOfMeasureId { get; set; }

        /// <summary>The base unit's symbol, as the caches fill it in.</summary>
        public string BaseUofMSymbol { get; set; }

        /// <summary>How many base units one of this unit is.</summary>
        public double ConversionFactor { get; set; }

        public bool IsBaseUnit
        {
            // A base unit not yet stored has base id 0, and a stored one names itself as its base.
            get { return BaseUnitOfMeasureId == 0 || BaseUnitOfMeasureId == Id; }
        }

        internal WS.UnitOfMeasure ToWebService()
        {
            // BaseUofMSymbol isn't part of the web-service unit and isn't sent.
            return new WS.UnitOfMeasure { Id = Id, UnitName = Name, Abbreviation = Abbreviation, BaseUofMId = BaseUnitOfMeasureId, ConversionFactor = ConversionFactor };
        }
    }

    /// <summary>Who may change items in the released and obsolete states while that security is enforced.</summary>
    public class Acl
    {
        public Acl(List<AccessControlEntry> entries)
        {
            Entries = entries;
        }

        public List<AccessControlEntry> Entries { get; private set; }
    }

    public class AccessControlEntry
    {
        public AccessControlEntry(long userId, string userName, bool allow)
        {
            UserId = userId;
            UserName = userName;
            Allow = allow;
        }

        public long UserId { get; private set; }
        public string UserName { get; private set; }
        public bool Allow { get; set; }
    }

    /// <summary>The link to an ERP system: the message queues the server exchanges items with.</summary>
    public class ERP
    {
        public ERP(WS.MSMQSettings settings)
        {
            Proxy = settings;
        }

        public WS.MSMQSettings Proxy { get; private set; }
    }

    public partial class ItemServices
    {
        public bool GetRestrictAssignDesignFiles()
        {
            return Service.GetRestrictAssignDesignFiles();
        }

        public void SetRestrictAssignDesignFiles(bool restrict)
        {
            Service.SetRestrictAssignDesignFiles(restrict);
        }

        public bool GetWatermarkingEnabled()
        {
            return Service.GetWatermarkingEnabled();
        }

        public void SetWatermarkingEnabled(bool enabled)
        {
            Service.SetWatermarkingEnabled(enabled);
        }

        public void UpdateDWFWatermarkDefinitions(List<WS.WatermarkingParameter> definitions)
        {
            Service.UpdateDWFWatermarkDefinitions(definitions.ToArray());
        }

        public bool GetUseACLForItemLifeCycleStates()
        {
            return Service.GetUseACLForItemLifeCycleStates();
        }

        public List<UnitOfMeasure> GetAllUnitsOfMeasure()
        {
            // Every call fetches all units from the server, so each method built on this one makes
            // its own round trip.
            return Service.GetAllUnitsOfMeasure().Select(u => new UnitOfMeasure(u)).ToList();
        }

        public List<UnitOfMeasure> GetAllBaseUnitsOfMeasure()
        {
            return GetAllUnitsOfMeasure().Where(u => u.IsBaseUnit).ToList();
        }

        public UnitOfMeasure GetUnitOfMeasure(long unitId)
        {
            // The result is null when no unit has the id.
            return GetAllUnitsOfMeasure().FirstOrDefault(u => u.Id == unitId);
        }

        /// <summary>The units of the unit's family: its base unit and the units of that base.</summary>
        public List<UnitOfMeasure> GetUnitOfMeasureFamily(long unitId)
        {
            List<UnitOfMeasure> all = GetAllUnitsOfMeasure();
            // Single throws when no unit has the id.
            UnitOfMeasure unit = all.Single(u => u.Id == unitId);
            // A stored base unit has its own id as base id, so the family holds the base unit and
            // every unit derived from it. For example, meter (id 5, base 5) and centimeter (base
            // 5) come back together.
            return all.Where(u => u.BaseUnitOfMeasureId == unit.BaseUnitOfMeasureId).ToList();
        }

        public UnitOfMeasure AddUnitOfMeasure(UnitOfMeasure unit)
        {
            // The server's copy is returned, and it carries the assigned id. The argument's Id
            // isn't changed.
            return new UnitOfMeasure(Service.AddUnitOfMeasure(unit.ToWebService()));
        }

        public void UpdateUnitOfMeasure(UnitOfMeasure unit)
        {
            Service.UpdateUnitOfMeasure(unit.ToWebService());
        }

        public void DeleteUnitOfMeasure(long unitId)
        {
            Service.DeleteUnitOfMeasure(unitId);
        }

        public List<RevisionScheme> GetAllRevisionSchemes()
        {
            // Each scheme keeps its revision labels in the order the server gives.
            return ConnectionManager.Instance.Connection.WebServiceManager.RevisionService.GetAllRevisionSchemes()
                .Select(r => new RevisionScheme(r.Name, r.Values.ToList(), r.Delimiter)).ToList();
        }

        public RevisionScheme AddRevisionScheme(string name, List<string> values, string delimiter)
        {
            WS.RevScheme scheme = ConnectionManager.Instance.Connection.WebServiceManager.RevisionService.AddRevisionScheme(name, values.ToArray(), delimiter);
            return new RevisionScheme(scheme.Name, scheme.Values.ToList(), scheme.Delimiter);
        }
    }

    /// <summary>The lifecycle administration of the items.</summary>
    public class LifeCycleServices
    {
        /// <summary>
        /// One shared instance is used. Service is looked up on every call, so it follows the
        /// current connection.
        /// </summary>
        private static readonly LifeCycleServices s_instance = new LifeCycleServices();

        public static LifeCycleServices Instance
        {
            get { return s_instance; }
        }

        private static WS.ItemService Service
        {
            get { return ConnectionManager.Instance.Connection.WebServiceManager.ItemService; }
        }

        public List<LifeCycleDefinition> GetAllLifeCycleDefs()
        {
            return ItemServices.Instance.GetLifeCycleDefinitions();
        }

        /// <summary>Stores the state's name.</summary>
        public void SetLifeCycleDef(LifeCycleDefinition definition)
        {
            // Only the name is sent, so other changes to the definition aren't stored here.
            Service.SetItemLifeCycleStateName(definition.Id, definition.Name);
        }

        public long GetLifeCycleTransitionAction(long fromStateId, long toStateId)
        {
            return Service.GetLifeCycleTransitionAction(fromStateId, toStateId);
        }

        public void SetLifeCycleTransitionAction(long fromStateId, long toStateId, long action)
        {
            Service.SetLifeCycleTransitionAction(fromStateId, toStateId, action);
        }

        public Acl GetItemLifeCycleStatesACL()
        {
            return new Acl(Service.GetItemLifeCycleStatesACL().Select(e => new AccessControlEntry(e.UserId, e.UserName, e.Allow)).ToList());
        }

        public void UpdateItemLifeCycleStatesACLAndSecurity(bool enforce, Acl acl)
        {
            // The enforce flag and the whole entry list are sent in one call, and that list takes
            // the place of the stored one.
            Service.UpdateItemLifeCycleStatesACLAndSecurity(enforce, acl.Entries.Select(e => new WS.ACE { UserId = e.UserId, UserName = e.UserName, Allow = e.Allow }).ToArray());
        }
    }
}
