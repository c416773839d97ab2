using System.ComponentModel;
using System.Collections;
using Connectivity.Services.LifeCyclesAndRevisions;

namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Represents a collection of strongly-typed ILifeCycleControlled entries that can be bound to a DataGrid 
    /// </summary>
    internal class LifeCycleControlledCollection : CollectionBase, ITypedList
    {
        /// <summary>
        /// Expose the ILifeCycleControlled Add functionality
        /// </summary>
        /// <param name="lcControlled"></param>
        public void Add(ILifeCycleControlled lcControlled)
        {
            // Only ILifeCycleControlled entries go in through this method, which keeps the list
            // strongly typed for binding.
            InnerList.Add(lcControlled);
        }

        #region ITypedList Members

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // The grid gets exactly three columns in this order, whatever listAccessors holds, so
            // nested lists expose the same columns.
            ArrayList ary = new ArrayList
            {
                new LCControlledPropertyDescriptor(SetEffectivityGridColumns.ItemNumber_ColumnCaption),	                // Item Number
                new LCControlledPropertyDescriptor(SetEffectivityGridColumns.EffectiveDate_ColumnCaption),              // Effective Date
                new LCControlledPropertyDescriptor(SetEffectivityGridColumns.ExpireDate_ColumnCaption)	                // Expire Date
			};

            PropertyDescriptor[] props = (PropertyDescriptor[])ary.ToArray(typeof(PropertyDescriptor));
            return new PropertyDescriptorCollection(props);
        }

        /// <summary>
        /// An empty name is returned for every accessor; the grid needs no list name for these
        /// columns.
        /// </summary>
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return string.Empty;
        }

        #endregion
    }
}
