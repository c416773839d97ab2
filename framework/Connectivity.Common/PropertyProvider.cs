using System;
using System.Collections.Generic;

using Connectivity.Explorer.Framework.PropertyProvider;
using Connectivity.Request.Foundation.Currency;

namespace Connectivity.Explorer.Framework.PropertyProvider
{
    /// <summary>Loads the property definitions of a kind of object.</summary>
    public interface IPropertyDefinitionProvider
    {
        PropertyDefinitionDictionary LoadDefinitions();
    }
}

namespace Connectivity.Common
{
    /// <summary>
    /// The property definitions of a kind of explorer object, loaded by its definition provider
    /// and kept until they are reloaded; its value provider gives the objects' values.
    /// </summary>
    public class PropertyProvider
    {
        private PropertyDefinitionDictionary m_definitions;

        public PropertyProvider(Type objectType)
        {
            ObjectType = objectType;
            Name = objectType.Name;
        }

        public Type ObjectType { get; private set; }
        public string Name { get; set; }
        public object DefinitionProvider { get; set; }
        public object ValueProvider { get; set; }

        public PropertyDefinitionDictionary Definitions
        {
            get
            {
                if (m_definitions == null)
                    ReloadDefinitions();
                return m_definitions;
            }
        }

        public void ReloadDefinitions()
        {
            var provider = DefinitionProvider as IPropertyDefinitionProvider;
            m_definitions = provider != null ? provider.LoadDefinitions() : new PropertyDefinitionDictionary();
        }
    }

    /// <summary>Services that modules register for a kind of object, such as a property grid's provider for a class.</summary>
    public class ServiceRegistry
    {
        private readonly Dictionary<Type, Dictionary<object, object>> m_services = new Dictionary<Type, Dictionary<object, object>>();

        public void Add<TService, TKey>(TService service, TKey key)
        {
            Dictionary<object, object> services;
            if (!m_services.TryGetValue(typeof(TService), out services))
                m_services[typeof(TService)] = services = new Dictionary<object, object>();
            services[key] = service;
        }

        /// <summary>Whether a service of the kind is registered for any key.</summary>
        public bool Contains<TService>()
        {
            return m_services.ContainsKey(typeof(TService));
        }

        /// <summary>The service registered for the key; for a class, the one of its nearest registered base.</summary>
        public TService Get<TService, TKey>(TKey key)
        {
            Dictionary<object, object> services;
            if (!m_services.TryGetValue(typeof(TService), out services))
                return default(TService);
            object service;
            for (object k = key; k != null; k = k is Type ? ((Type)k).BaseType : null)
                if (services.TryGetValue(k, out service))
                    return (TService)service;
            return default(TService);
        }
    }
}
