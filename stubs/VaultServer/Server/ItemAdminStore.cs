// Stand-in for the vault server: the item administration it keeps (units of measure, revision
// schemes, the security of item lifecycle states, the actions of lifecycle transitions, the ERP
// link settings).
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace VaultServer
{
    public class UnitRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Abbreviation;
        /// <summary>The base unit of the unit's family; its own id for a base unit.</summary>
        [XmlAttribute] public long BaseUnitId;
        /// <summary>How many base units one of this unit is.</summary>
        [XmlAttribute] public double ConversionFactor;
    }

    public class RevisionSchemeRecord
    {
        [XmlAttribute] public long Id;
        [XmlAttribute] public string Name;
        [XmlAttribute] public string Delimiter;
        public List<string> Values = new List<string>();
    }

    /// <summary>Whether a user may change items in the released and obsolete states while that security is enforced.</summary>
    public class StateAclEntryRecord
    {
        [XmlAttribute] public long UserId;
        [XmlAttribute] public bool Allow;
    }

    /// <summary>What a lifecycle transition does besides changing the state: 8, 16 or 32 starts the item's next revision (of the primary, secondary or tertiary level).</summary>
    public class TransitionActionRecord
    {
        [XmlAttribute] public long FromStateId;
        [XmlAttribute] public long ToStateId;
        [XmlAttribute] public long Action;
    }

    public class MsmqSettingsRecord
    {
        [XmlAttribute] public string MachineName;
        [XmlAttribute] public string InboundQueue;
        [XmlAttribute] public string OutboundQueue;
    }

    internal static class ItemAdminStore
    {
        /// <summary>The transition action that starts the item's next primary revision, and those that start any next revision.</summary>
        public const long NextRevisionAction = 8;
        public const long NextRevisionActions = 8 | 16 | 32;

        /// <summary>Gives a store what a fresh server has of item administration, if it lacks it; true if it did.</summary>
        public static bool EnsureItemAdministration(VaultData data)
        {
            bool changed = false;
            if (data.Units.Count == 0)
            {
                UnitRecord each = Unit(data, "Each", "ea", 0, 1);
                UnitRecord meter = Unit(data, "Meter", "m", 0, 1);
                Unit(data, "Millimeter", "mm", meter.Id, 0.001);
                UnitRecord kilogram = Unit(data, "Kilogram", "kg", 0, 1);
                Unit(data, "Gram", "g", kilogram.Id, 0.001);
                changed = true;
            }
            if (data.RevisionSchemes.Count == 0)
            {
                data.RevisionSchemes.Add(new RevisionSchemeRecord { Id = data.NewId(), Name = "Alpha", Delimiter = ".", Values = Enumerable.Range('A', 26).Select(c => ((char)c).ToString()).ToList() });
                data.RevisionSchemes.Add(new RevisionSchemeRecord { Id = data.NewId(), Name = "Numeric", Delimiter = ".", Values = Enumerable.Range(1, 99).Select(n => n.ToString()).ToList() });
                changed = true;
            }
            if (data.TransitionActions.Count == 0)
            {
                data.TransitionActions.Add(new TransitionActionRecord { FromStateId = 2, ToStateId = 0, Action = NextRevisionAction });
                changed = true;
            }
            return changed;
        }

        private static UnitRecord Unit(VaultData data, string name, string abbreviation, long baseUnitId, double factor)
        {
            var unit = new UnitRecord { Id = data.NewId(), Name = name, Abbreviation = abbreviation, ConversionFactor = factor };
            unit.BaseUnitId = baseUnitId == 0 ? unit.Id : baseUnitId;
            data.Units.Add(unit);
            return unit;
        }

        /// <summary>The action of the transition; 0 for none.</summary>
        public static long TransitionAction(VaultData data, long fromStateId, long toStateId)
        {
            TransitionActionRecord record = data.TransitionActions.FirstOrDefault(t => t.FromStateId == fromStateId && t.ToStateId == toStateId);
            return record != null ? record.Action : 0;
        }

        /// <summary>Whether the user may change items in the state: always, but in released and obsolete ones while their security is enforced.</summary>
        public static bool MayChange(VaultData data, long userId, long stateId)
        {
            if (!data.UseItemStateAcl || (stateId != 2 && stateId != 3))
                return true;
            return data.ItemStateAcl.Any(e => e.UserId == userId && e.Allow);
        }
    }
}
