using System;
using System.Collections.Generic;
using System.Linq;

using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Framework.PropertyProvider;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Foundation.Requests;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// The explorer type of item revisions: it provides the item property definitions, which it
    /// keeps until they are loaded again. Revisions are shown in the item master's view.
    /// </summary>
    public class ItemObjectType : IExplorerObjectType, IPropertyDefinitionProvider
    {
        private PropertyDefinitionDictionary m_propertyList;

        public override Type Type
        {
            get { return typeof(ItemRevisionExplorerObject); }
        }

        /// <summary>Every item property definition, by id.</summary>
        public PropertyDefinitionDictionary PropertyList
        {
            get
            {
                if (m_propertyList == null)
                    LoadDefinitions();
                return m_propertyList;
            }
        }

        public PropertyDefinitionDictionary LoadDefinitions()
        {
            var request = new GetPropertyDefinitions("ITEM");
            RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
            m_propertyList = request.Result;
            return m_propertyList;
        }

        /// <summary>The definition of the id; null if there is none.</summary>
        public PropertyDefinition GetPropertyDefinition(long id)
        {
            PropertyDefinition definition;
            return PropertyList.TryGetValue(id, out definition) ? definition : null;
        }

        /// <summary>The definition of the system name; null if there is none.</summary>
        public PropertyDefinition GetPropertyDefinition(string systemName)
        {
            return PropertyList[systemName];
        }

        /// <summary>The active user-defined definitions, by display name.</summary>
        public List<PropertyDefinition> GetUserDefinedPropertyDefinitionList()
        {
            return PropertyList.Values.Where(d => !d.IsSystem && d.Active).OrderBy(d => d.DisplayName, StringComparer.CurrentCultureIgnoreCase).ToList();
        }
    }
}
