// Stand-in for the vault server: the item administration of its item, revision and package
// services (options, DWF watermarks, units of measure, revision schemes, lifecycle state names,
// transition actions and security, the ERP link settings).
using System;
using System.Linq;

using VaultServer;

namespace Autodesk.Connectivity.WebServices
{
    public class UnitOfMeasure
    {
        public long Id { get; set; }
        public string UnitName { get; set; }
        public string Abbreviation { get; set; }
        public long BaseUofMId { get; set; }
        public double ConversionFactor { get; set; }
    }

    public class RevScheme
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Delimiter { get; set; }
        public string[] Values { get; set; }
    }

    /// <summary>Whether a user may change items in the released and obsolete states.</summary>
    public class ACE
    {
        public long UserId { get; set; }
        public string UserName { get; set; }
        public bool Allow { get; set; }
    }

    /// <summary>The message queues of the link to an ERP system.</summary>
    public class MSMQSettings
    {
        public string MachineName { get; set; }
        public string InboundQueue { get; set; }
        public string OutboundQueue { get; set; }
    }

    public partial class ItemService
    {
        public bool GetRestrictAssignDesignFiles()
        {
            return (bool)Invoke("GetRestrictAssignDesignFiles", new object[0], () => Call((data, session) => new object[] { data.RestrictAssignDesignFiles }))[0];
        }

        public void SetRestrictAssignDesignFiles(bool restrict)
        {
            Invoke("SetRestrictAssignDesignFiles", new object[] { restrict }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                data.RestrictAssignDesignFiles = restrict;
                return new object[] { null };
            }));
        }

        public bool GetWatermarkingEnabled()
        {
            return (bool)Invoke("GetWatermarkingEnabled", new object[0], () => Call((data, session) => new object[] { data.WatermarkingEnabled }))[0];
        }

        public void SetWatermarkingEnabled(bool enabled)
        {
            Invoke("SetWatermarkingEnabled", new object[] { enabled }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                data.WatermarkingEnabled = enabled;
                return new object[] { null };
            }));
        }

        /// <summary>Replaces the watermark definitions; at most one per lifecycle state.</summary>
        public void UpdateDWFWatermarkDefinitions(WatermarkingParameter[] definitions)
        {
            Invoke("UpdateDWFWatermarkDefinitions", new object[] { definitions }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                if (definitions.GroupBy(d => d.LfCycStateId).Any(g => g.Count() > 1))
                    throw ServerFault.Create(ServerFault.FileExists, "A lifecycle state has one watermark at most.");
                data.Watermarks = definitions.Select(d => new WatermarkRecord
                {
                    Id = d.Id != 0 ? d.Id : data.NewId(), StateId = d.LfCycStateId, Text = d.Text, FontName = d.FontName,
                    FontSize = d.FontSize, Color = d.Color, Position = d.Position
                }).ToList();
                return new object[] { null };
            }));
        }

        public UnitOfMeasure[] GetAllUnitsOfMeasure()
        {
            return (UnitOfMeasure[])Invoke("GetAllUnitsOfMeasure", new object[0], () => Call((data, session) =>
                new object[] { data.Units.Select(ToUnit).ToArray() }))[0];
        }

        public UnitOfMeasure AddUnitOfMeasure(UnitOfMeasure unit)
        {
            return (UnitOfMeasure)Invoke("AddUnitOfMeasure", new object[] { unit }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                var record = new UnitRecord { Id = data.NewId() };
                Store(data, record, unit);
                data.Units.Add(record);
                return new object[] { ToUnit(record) };
            }))[0];
        }

        public void UpdateUnitOfMeasure(UnitOfMeasure unit)
        {
            Invoke("UpdateUnitOfMeasure", new object[] { unit }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                Store(data, UnitOf(data, unit.Id), unit);
                return new object[] { null };
            }));
        }

        /// <summary>Deletes a unit; a base unit that other units are of, or a unit that items have, is refused.</summary>
        public void DeleteUnitOfMeasure(long unitId)
        {
            Invoke("DeleteUnitOfMeasure", new object[] { unitId }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                UnitRecord unit = UnitOf(data, unitId);
                if (data.Units.Any(u => u.BaseUnitId == unit.Id && u.Id != unit.Id))
                    throw ServerFault.Create(ServerFault.UnitInUse, "Other units are based on " + unit.Name + ".");
                if (data.Items.Any(i => i.Units == unit.Name || i.BomLinks.Any(l => l.Units == unit.Name)))
                    throw ServerFault.Create(ServerFault.UnitInUse, "Items are measured in " + unit.Name + ".");
                data.Units.Remove(unit);
                return new object[] { null };
            }));
        }

        private static void Store(VaultData data, UnitRecord record, UnitOfMeasure unit)
        {
            if (string.IsNullOrWhiteSpace(unit.UnitName) || string.IsNullOrWhiteSpace(unit.Abbreviation))
                throw ServerFault.Create(ServerFault.NotFound, "A unit needs a name and a symbol.");
            if (data.Units.Any(u => u.Id != record.Id && (string.Equals(u.Name, unit.UnitName, StringComparison.OrdinalIgnoreCase) || u.Abbreviation == unit.Abbreviation)))
                throw ServerFault.Create(ServerFault.FileExists, "Another unit has the name or the symbol.");
            bool isBase = unit.BaseUofMId == 0 || unit.BaseUofMId == record.Id;
            if (!isBase && !data.Units.Any(u => u.Id == unit.BaseUofMId && u.BaseUnitId == u.Id))
                throw ServerFault.Create(ServerFault.NotFound, "There is no base unit " + unit.BaseUofMId + ".");
            record.Name = unit.UnitName;
            record.Abbreviation = unit.Abbreviation;
            record.BaseUnitId = isBase ? record.Id : unit.BaseUofMId;
            record.ConversionFactor = isBase ? 1 : unit.ConversionFactor;
        }

        private static UnitRecord UnitOf(VaultData data, long unitId)
        {
            UnitRecord unit = data.Units.FirstOrDefault(u => u.Id == unitId);
            if (unit == null)
                throw ServerFault.Create(ServerFault.NotFound, "There is no unit " + unitId + ".");
            return unit;
        }

        private static UnitOfMeasure ToUnit(UnitRecord unit)
        {
            return new UnitOfMeasure { Id = unit.Id, UnitName = unit.Name, Abbreviation = unit.Abbreviation, BaseUofMId = unit.BaseUnitId, ConversionFactor = unit.ConversionFactor };
        }

        /// <summary>Renames a lifecycle state of the items.</summary>
        public void SetItemLifeCycleStateName(long stateId, string name)
        {
            Invoke("SetItemLifeCycleStateName", new object[] { stateId, name }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                ItemLifeCycleStateRecord state = data.ItemLifeCycleStates.FirstOrDefault(s => s.Id == stateId);
                if (state == null)
                    throw ServerFault.Create(ServerFault.NotFound, "There is no lifecycle state " + stateId + ".");
                if (string.IsNullOrWhiteSpace(name) || data.ItemLifeCycleStates.Any(s => s.Id != stateId && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)))
                    throw ServerFault.Create(ServerFault.FileExists, "Another state has the name '" + name + "'.");
                state.Name = name;
                return new object[] { null };
            }));
        }

        public long GetLifeCycleTransitionAction(long fromStateId, long toStateId)
        {
            return (long)Invoke("GetLifeCycleTransitionAction", new object[] { fromStateId, toStateId }, () => Call((data, session) =>
                new object[] { ItemAdminStore.TransitionAction(data, fromStateId, toStateId) }))[0];
        }

        public void SetLifeCycleTransitionAction(long fromStateId, long toStateId, long action)
        {
            Invoke("SetLifeCycleTransitionAction", new object[] { fromStateId, toStateId, action }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                if (!data.ItemLifeCycleStates.Any(s => s.Id == fromStateId && s.Successors.Contains(toStateId)))
                    throw ServerFault.Create(ServerFault.NotFound, "There is no transition from state " + fromStateId + " to " + toStateId + ".");
                data.TransitionActions.RemoveAll(t => t.FromStateId == fromStateId && t.ToStateId == toStateId);
                data.TransitionActions.Add(new TransitionActionRecord { FromStateId = fromStateId, ToStateId = toStateId, Action = action });
                return new object[] { null };
            }));
        }

        public bool GetUseACLForItemLifeCycleStates()
        {
            return (bool)Invoke("GetUseACLForItemLifeCycleStates", new object[0], () => Call((data, session) => new object[] { data.UseItemStateAcl }))[0];
        }

        /// <summary>Every user, and whether each may change items in the released and obsolete states.</summary>
        public ACE[] GetItemLifeCycleStatesACL()
        {
            return (ACE[])Invoke("GetItemLifeCycleStatesACL", new object[0], () => Call((data, session) =>
                new object[] { data.Users.Select(u => new ACE { UserId = u.Id, UserName = u.Name, Allow = data.ItemStateAcl.Any(e => e.UserId == u.Id && e.Allow) }).ToArray() }))[0];
        }

        public void UpdateItemLifeCycleStatesACLAndSecurity(bool enforce, ACE[] acl)
        {
            Invoke("UpdateItemLifeCycleStatesACLAndSecurity", new object[] { enforce, acl }, () => Call((data, session) =>
            {
                CheckAdministrator(data, session);
                data.UseItemStateAcl = enforce;
                data.ItemStateAcl = acl.Where(e => data.User(e.UserId) != null).Select(e => new StateAclEntryRecord { UserId = e.UserId, Allow = e.Allow }).ToList();
                return new object[] { null };
            }));
        }
    }

    public partial class RevisionService : WebServiceBase<RevisionSvc.SecurityHeader>
    {
        public RevisionService() : base("RevisionService.asmx") { }

        public RevScheme[] GetAllRevisionSchemes()
        {
            return (RevScheme[])Invoke("GetAllRevisionSchemes", new object[0], () => Call((data, session) =>
                new object[] { data.RevisionSchemes.Select(r => new RevScheme { Id = r.Id, Name = r.Name, Delimiter = r.Delimiter, Values = r.Values.ToArray() }).ToArray() }))[0];
        }

        /// <summary>Adds a revision scheme: its values in order; the name and the values must be new.</summary>
        public RevScheme AddRevisionScheme(string name, string[] values, string delimiter)
        {
            return (RevScheme)Invoke("AddRevisionScheme", new object[] { name, values, delimiter }, () => Call((data, session) =>
            {
                VaultStore.CheckAdministrator(data, session, "Only an administrator can add a revision scheme.");
                if (data.RevisionSchemes.Any(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)))
                    throw ServerFault.Create(ServerFault.FileExists, "There is a revision scheme named " + name + ".");
                if (values.Length == 0 || values.Distinct().Count() != values.Length || values.Any(v => v.Contains(delimiter)))
                    throw ServerFault.Create(ServerFault.NotFound, "A scheme's values are distinct and hold no delimiter.");
                var scheme = new RevisionSchemeRecord { Id = data.NewId(), Name = name, Delimiter = delimiter, Values = values.ToList() };
                data.RevisionSchemes.Add(scheme);
                return new object[] { new RevScheme { Id = scheme.Id, Name = scheme.Name, Delimiter = scheme.Delimiter, Values = values } };
            }))[0];
        }
    }

    public partial class PackageService : WebServiceBase<PackageSvc.SecurityHeader>
    {
        public PackageService() : base("PackageService.asmx") { }

        public MSMQSettings GetMSMQConfiguration()
        {
            return (MSMQSettings)Invoke("GetMSMQConfiguration", new object[0], () => Call((data, session) =>
                new object[] { data.MsmqSettings == null ? null : new MSMQSettings { MachineName = data.MsmqSettings.MachineName, InboundQueue = data.MsmqSettings.InboundQueue, OutboundQueue = data.MsmqSettings.OutboundQueue } }))[0];
        }

        public void SetMSMQConfiguration(MSMQSettings settings)
        {
            Invoke("SetMSMQConfiguration", new object[] { settings }, () => Call((data, session) =>
            {
                VaultStore.CheckAdministrator(data, session, "Only an administrator can change the ERP link.");
                data.MsmqSettings = new MsmqSettingsRecord { MachineName = settings.MachineName, InboundQueue = settings.InboundQueue, OutboundQueue = settings.OutboundQueue };
                return new object[] { null };
            }));
        }

        /// <summary>Tries the link's queues: Message Queuing is not on this server, so the test fails as the server says.</summary>
        public bool TestMSMQConfiguration(MSMQSettings settings)
        {
            // This stub throws on every call, whatever the settings, so it never returns true; the
            // real service tries to reach the given queues.
            return (bool)Invoke("TestMSMQConfiguration", new object[] { settings }, () => Call<object[]>((data, session) =>
            {
                throw ServerFault.Create(ServerFault.MessageQueueUnavailable, "Message Queuing is not installed on the server, so the queues of " + settings.MachineName + " cannot be reached.");
            }))[0];
        }
    }
}
