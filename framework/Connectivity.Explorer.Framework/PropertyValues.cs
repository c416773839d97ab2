using System.Collections.Generic;
using System.ComponentModel;

using Connectivity.Request.Foundation.Currency;

namespace Connectivity.Explorer.Framework.PropertyProvider
{
    /// <summary>Edits the property values of the objects of a kind.</summary>
    public interface IPropertyEditor
    {
    }

    /// <summary>
    /// Gives the property values of the objects of a kind, all at once or in batches reported to a
    /// background worker, and the texts their cells and tips show.
    /// </summary>
    public interface IPropertyValueProvider
    {
        IPropertyEditor PropertyEditor { get; set; }
        PropertyRetrievalValues GetPropertyValues(PropertyRetrievalArguments args);

        /// <summary>Reports each batch of values as a PropertyRetrievalIncrementalResults, with its percentage done.</summary>
        void GetPropertyValues(BackgroundWorker worker, PropertyRetrievalArguments args);

        /// <summary>The text a cell shows instead of its value's; null keeps the value's.</summary>
        string GetCellTextOverride(IExplorerObject explorerObject, PropertyDefinition propDef, string strCurrentValue, object currentValue);

        /// <summary>The tip of a cell; null shows none.</summary>
        string GetDataTip(IExplorerObject explorerObject, PropertyDefinition propDef, object currentCellValue, string strCurrentValue);

        /// <summary>Forgets the values kept of the objects, so they are read again.</summary>
        void ClearDynamicPropertyValues(IList<IExplorerObject> explorerObjects);
    }

    /// <summary>The objects whose values are asked for, and the properties.</summary>
    public class PropertyRetrievalArguments
    {
        public PropertyRetrievalArguments(IList<IExplorerObject> objects, List<PropertyDefinition> definitions)
        {
            Objects = objects;
            Definitions = definitions;
        }

        public IList<IExplorerObject> Objects { get; private set; }
        public List<PropertyDefinition> Definitions { get; private set; }
    }

    /// <summary>Values read, by object and property.</summary>
    public class PropertyRetrievalValues : Dictionary<IExplorerObject, Dictionary<PropertyDefinition, object>>
    {
    }

    /// <summary>A batch of values, and the properties it was read for.</summary>
    public class PropertyRetrievalIncrementalResults
    {
        public PropertyRetrievalIncrementalResults(PropertyRetrievalValues values, List<PropertyDefinition> definitions)
        {
            Values = values;
            Definitions = definitions;
        }

        public PropertyRetrievalValues Values { get; private set; }
        public List<PropertyDefinition> Definitions { get; private set; }
    }
}
