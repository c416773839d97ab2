using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Request.Foundation.Currency;
using WS = Autodesk.Connectivity.WebServices;

namespace Connectivity.Request.Foundation.Currency
{
    /// <summary>An entity of the vault with versions: a file or an item.</summary>
    public interface IEntity
    {
        long EntityMasterId { get; }
    }

    /// <summary>A class of entities: "FILE", "ITEM".</summary>
    public class EntityClass
    {
        public EntityClass(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }

    /// <summary>A category of an entity class.</summary>
    public class EntityCategory
    {
        /// <summary>The category that stands for every category, as constraints for all of them name it.</summary>
        public static readonly EntityCategory DefaultCategory = new EntityCategory(0, string.Empty, null, false);

        public EntityCategory(long id, string name, EntityClass associatedEntityClass, bool isDefault)
        {
            ID = id;
            Name = name;
            AssociatedEntityClass = associatedEntityClass;
            IsDefault = isDefault;
        }

        public long ID { get; private set; }
        public string Name { get; private set; }
        public EntityClass AssociatedEntityClass { get; private set; }

        /// <summary>Whether new entities of the class get this category.</summary>
        public bool IsDefault { get; private set; }

        internal static EntityCategory FromWebService(WS.Cat cat)
        {
            return new EntityCategory(cat.CatId, cat.CatName, new EntityClass(cat.EntClassId), cat.IsDefault);
        }
    }

    public enum PropertyConstraintType
    {
        ValueRequired,
        StringMinLength,
        StringMaxLength,
        StringCaseSensitivity,
        StringListOfValues,
        MinValue,
        MaxValue,
        MinDateTime,
        MaxDateTime
    }

    /// <summary>The values of a case constraint.</summary>
    public class CaseSensitivityConstraint
    {
        public enum CaseSensitivity
        {
            FORCEUPPERCASE,
            ForceUpperCase = FORCEUPPERCASE,
            FORCELOWERCASE,
            ForceLowerCase = FORCELOWERCASE,
            FORCESENTENCECASE,
            ForceSentenceCase = FORCESENTENCECASE,
            FORCENAMECASE,
            ForceNameCase = FORCENAMECASE
        }
    }

    /// <summary>A rule that a property's values must keep in a category.</summary>
    public class PropertyConstraint
    {
        internal PropertyConstraint(WS.PropConstr constraint, EntityCategory category)
        {
            ID = constraint.Id;
            PropDefID = constraint.PropDefId;
            EntityCategory = category;
            // Enum.Parse is case-sensitive here and throws on a type name that isn't a member of
            // PropertyConstraintType.
            ConstraintType = (PropertyConstraintType)Enum.Parse(typeof(PropertyConstraintType), constraint.Typ);
            ConstraintValue = constraint.Val;
        }

        public long ID { get; private set; }
        public long PropDefID { get; private set; }
        public EntityCategory EntityCategory { get; private set; }
        public PropertyConstraintType ConstraintType { get; private set; }
        public object ConstraintValue { get; private set; }
    }

    /// <summary>The constraints of a property definition.</summary>
    public class PropertyConstraints
    {
        private readonly List<PropertyConstraint> m_constraints = new List<PropertyConstraint>();

        internal void Add(PropertyConstraint constraint)
        {
            m_constraints.Add(constraint);
        }

        public List<PropertyConstraint> GetAllConstraints()
        {
            // This returns a copy, so callers can't add to or remove from the property's
            // constraints.
            return new List<PropertyConstraint>(m_constraints);
        }
    }

    /// <summary>A revision scheme: the revision labels in order, and the delimiter of its levels.</summary>
    public class RevisionScheme
    {
        public RevisionScheme(string name, List<string> values, string delimiter)
        {
            Name = name;
            Values = values;
            Delimiter = delimiter;
        }

        public string Name { get; private set; }
        public List<string> Values { get; private set; }
        public string Delimiter { get; private set; }
    }

    /// <summary>Property definitions by id, and by system name.</summary>
    public class PropertyDefinitionDictionary : Dictionary<long, PropertyDefinition>
    {
        /// <summary>Adds the definition; the client's own definitions (id 0) are told apart by their system names.</summary>
        public void Add(PropertyDefinition definition)
        {
            if (definition.Id != 0)
            {
                // Server definitions are keyed by their id, so a second one with the same id
                // replaces the first.
                this[definition.Id] = definition;
                return;
            }
            // This is a linear scan by system name, and it returns null when no definition has
            // that name.
            PropertyDefinition same = this[definition.SystemName];
            // An id-0 definition whose system name already belongs to an id-0 entry replaces that
            // entry under its key. Otherwise it gets a new negative key: with no negative keys it
            // gets -1, and with -1 and -2 taken it gets -3. The key is only free while negative
            // keys are added here alone, so they run -1, -2, and so on. A same-named definition
            // with a server id is left in place.
            this[same != null && same.Id == 0 ? Keys.First(k => this[k] == same) : -1 - Keys.Count(k => k < 0)] = definition;
        }

        /// <summary>The definition of the system name given; null if there is none.</summary>
        public PropertyDefinition this[string systemName]
        {
            // When several definitions share a system name, the first in enumeration order is
            // returned.
            get { return Values.FirstOrDefault(d => d.SystemName == systemName); }
        }
    }
}

namespace Connectivity.Request.Foundation.Requests
{
    /// <summary>The categories of an entity class.</summary>
    public class GetAvailableCategories : RuntimeRequest
    {
        private readonly string m_entityClassId;

        public GetAvailableCategories(string entityClassId)
        {
            m_entityClassId = entityClassId;
        }

        public List<EntityCategory> Result { get; private set; }

        protected internal override void Run()
        {
            Result = ConnectionManager.Instance.Connection.WebServiceManager.CategoryService.GetCategoriesByEntityClassId(m_entityClassId)
                .Select(EntityCategory.FromWebService).ToList();
        }
    }

    /// <summary>The property definitions of an entity class, with their constraints.</summary>
    public class GetPropertyDefinitions : RuntimeRequest
    {
        private readonly string m_entityClassId;

        public GetPropertyDefinitions(string entityClassId)
        {
            m_entityClassId = entityClassId;
        }

        public PropertyDefinitionDictionary Result { get; private set; }

        protected internal override void Run()
        {
            var manager = ConnectionManager.Instance.Connection.WebServiceManager;
            // ToDictionary throws if the service returns two categories with the same id.
            var categories = manager.CategoryService.GetCategoriesByEntityClassId(m_entityClassId).ToDictionary(c => c.CatId, EntityCategory.FromWebService);
            var result = new PropertyDefinitionDictionary();
            var entityClass = new EntityClass(m_entityClassId);
            // Definitions are filled in before the constraints because each constraint is attached
            // by looking up its definition's id.
            foreach (WS.PropDef def in manager.PropertyService.GetPropertyDefinitionsByEntityClassId(m_entityClassId))
                result.Add(new PropertyDefinition(def.Id, entityClass, def.SysName, def.DispName, DataType(def.Typ)) { IsSystem = def.IsSys });
            foreach (WS.PropConstr constraint in manager.PropertyService.GetPropertyConstraintsByEntityClassId(m_entityClassId))
            {
                PropertyDefinition definition;
                EntityCategory category;
                // A constraint whose category isn't one of the class's categories is attributed to
                // DefaultCategory, the one that stands for all of them.
                if (!categories.TryGetValue(constraint.CatId, out category))
                    category = EntityCategory.DefaultCategory;
                // A constraint of a definition that isn't in the result is dropped.
                if (result.TryGetValue(constraint.PropDefId, out definition))
                    definition.Constraints.Add(new PropertyConstraint(constraint, category));
            }
            Result = result;
        }

        /// <summary>
        /// Any other data type, including one this switch doesn't know, is treated as text.
        /// </summary>
        internal static PropertyDefinition.EDataType DataType(WS.DataType type)
        {
            switch (type)
            {
                case WS.DataType.Numeric: return PropertyDefinition.EDataType.Numeric;
                case WS.DataType.DateTime: return PropertyDefinition.EDataType.DateTime;
                case WS.DataType.Bool: return PropertyDefinition.EDataType.Bool;
                case WS.DataType.Image: return PropertyDefinition.EDataType.Image;
                default: return PropertyDefinition.EDataType.Text;
            }
        }
    }

    /// <summary>
    /// Whether a property of an entity may be edited where its values come from a content source
    /// (a design application) as well: the values of the server's own properties come from the
    /// server, so only user-defined ones may.
    /// </summary>
    public class IsPropertyInstanceEditable : RuntimeRequest
    {
        private readonly PropertyDefinition m_definition;

        public IsPropertyInstanceEditable(string entityClassId, string providerSystemName, PropertyDefinition definition)
        {
            m_definition = definition;
        }

        public bool Result { get; private set; }

        protected internal override void Run()
        {
            // A null definition gives false. Only definitions that aren't the server's own system
            // properties are editable.
            Result = m_definition != null && !m_definition.IsSystem;
        }
    }

    /// <summary>What a constraint test found: whether the value keeps the constraints, and what it breaks.</summary>
    public class ConstraintTestResult
    {
        internal ConstraintTestResult(bool result, string restrictionMessage)
        {
            Result = result;
            RestrictionMessage = restrictionMessage;
        }

        public bool Result { get; private set; }
        public string RestrictionMessage { get; private set; }
    }

    /// <summary>Asks the server whether a value keeps the constraints its property has in a category.</summary>
    public class TestForConstraintViolation : RuntimeRequest
    {
        private readonly PropertyDefinition m_definition;
        private readonly EntityCategory m_category;
        private readonly object m_value;
        private readonly bool m_ignoreValueRequired;

        public TestForConstraintViolation(PropertyDefinition definition, EntityCategory category, object value, bool ignoreValueRequired)
        {
            m_definition = definition;
            m_category = category;
            m_value = value;
            m_ignoreValueRequired = ignoreValueRequired;
        }

        public ConstraintTestResult Result { get; private set; }

        protected internal override void Run()
        {
            // A null category is sent as id 0, the id of DefaultCategory.
            var broken = ConnectionManager.Instance.Connection.WebServiceManager.PropertyService
                .TestPropertyConstraints(m_definition.Id, m_category != null ? m_category.ID : 0, m_value)
                .Where(c => !(m_ignoreValueRequired && c.Typ == PropertyConstraintType.ValueRequired.ToString())).ToList();
            // The value passes only when nothing is left broken. The message then is the empty
            // string, and otherwise holds one line per broken constraint.
            Result = new ConstraintTestResult(broken.Count == 0, string.Join(Environment.NewLine, broken.Select(Message)));
        }

        private static string Message(WS.PropConstr constraint)
        {
            // An unknown constraint type throws here, just as in the PropertyConstraint
            // constructor.
            switch ((PropertyConstraintType)Enum.Parse(typeof(PropertyConstraintType), constraint.Typ))
            {
                case PropertyConstraintType.ValueRequired: return "A value is required.";
                case PropertyConstraintType.StringMinLength: return "The value must have at least " + constraint.Val + " characters.";
                case PropertyConstraintType.StringMaxLength: return "The value must have at most " + constraint.Val + " characters.";
                case PropertyConstraintType.StringCaseSensitivity: return "The value must be in the case " + constraint.Val + ".";
                // List values are separated by semicolons, so "A;B;C" is shown as "A, B, C".
                case PropertyConstraintType.StringListOfValues: return "The value must be one of: " + constraint.Val.Replace(";", ", ") + ".";
                case PropertyConstraintType.MinValue:
                case PropertyConstraintType.MinDateTime: return "The value must be at least " + constraint.Val + ".";
                // This covers MaxValue and MaxDateTime.
                default: return "The value must be at most " + constraint.Val + ".";
            }
        }
    }
}

namespace Connectivity.Request.Foundation.Requests.Categories
{
    /// <summary>The category that new entities of a class get.</summary>
    public class GetDefaultCategory : RuntimeRequest
    {
        private readonly string m_entityClassId;

        public GetDefaultCategory(string entityClassId)
        {
            m_entityClassId = entityClassId;
        }

        public EntityCategory Result { get; private set; }

        protected internal override void Run()
        {
            var request = new GetAvailableCategories(m_entityClassId);
            // The inner request is run directly, in the same call.
            request.Run();
            // The result is null when no category of the class is marked default.
            Result = request.Result.FirstOrDefault(c => c.IsDefault);
        }
    }
}

namespace Connectivity.Request.Common.Request.ObjectResolver
{
    /// <summary>
    /// The address of an object of the vault, which ResolveObject turns back into the object:
    /// vault://server/vault/ItemRevision/iteration id.
    /// </summary>
    public class GetObjectUri : RuntimeRequest
    {
        private readonly object m_object;

        public GetObjectUri(object obj)
        {
            m_object = obj;
        }

        public string Result { get; private set; }

        protected internal override void Run()
        {
            var itemRevision = m_object as Connectivity.Services.Item.ItemRevision;
            // Only item revisions have an address, and any other object type throws.
            if (itemRevision == null)
                throw new NotSupportedException("Objects of type " + m_object.GetType().Name + " have no address.");
            var connection = ConnectionManager.Instance.Connection;
            Result = "vault://" + Uri.EscapeDataString(connection.Server) + "/" + Uri.EscapeDataString(connection.Vault) + "/ItemRevision/" + itemRevision.IterationID.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>The object at an address that GetObjectUri made, read from the vault.</summary>
    public class ResolveObject : RuntimeRequest
    {
        private readonly string m_uri;

        public ResolveObject(string uri)
        {
            m_uri = uri;
        }

        public object Result { get; private set; }

        protected internal override void Run()
        {
            const string scheme = "vault://";
            // Without the scheme the segments are empty, so the length check below rejects the
            // address with the same exception.
            string[] segments = m_uri.StartsWith(scheme, StringComparison.Ordinal) ? m_uri.Substring(scheme.Length).Split('/') : new string[0];
            var connection = ConnectionManager.Instance.Connection;
            // The address needs exactly four segments. Only the vault is checked against the
            // current connection, ignoring case; the server segment isn't compared.
            if (segments.Length != 4 || segments[2] != "ItemRevision"
                || !string.Equals(Uri.UnescapeDataString(segments[1]), connection.Vault, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("'" + m_uri + "' is not the address of an item of this vault.");
            // long.Parse throws on a non-numeric or out-of-range id.
            Result = Connectivity.Services.Item.ItemServices.Instance.GetItemRevisionByItemIterationId(long.Parse(segments[3], CultureInfo.InvariantCulture));
        }
    }
}
