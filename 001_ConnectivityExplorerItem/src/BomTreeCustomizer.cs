using System;
using System.Collections;
using System.Windows.Forms;

using DevExpress.XtraTreeList;

using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Framework.GridState;

namespace Connectivity.Explorer.Item
{
	/// <summary>
	/// Specific customizer for the Item BOM Tree.
	/// </summary>
	public class BomTreeCustomizer : TreeDevExpressCustomizer
	{
		//Event fired when the customizer has made all changes to the grid - don't do anything in the app after this event.
		public event EventHandler CustomizerApplied;

		public BomTreeCustomizer(TreeList treeList, string contextName)
			: base(treeList, contextName)
		{
			// Only falls back to the item provider when the base constructor left none set.
			if (m_propertyProvider == null)
			{
                m_propertyProvider = ExplorerApp.PropertyManager.GetProviderCache(typeof(ItemUIObject));
			}
		}

		/// <summary>
		/// Apply the changes from the objects in the controller to the managed tree.
		/// </summary>
		/// <param name="updateType">Grid controller update type (new list, addedObject etc)</param>
		protected override void DoApply(UpdateType updateType)
		{
			// The base apply must finish first so handlers see the tree in its final state.
			base.DoApply(updateType);
			if (CustomizerApplied != null)
			{
				// Raised after every apply, whatever the update type.
				CustomizerApplied(this, new EventArgs());	
			}
		}

		/// <summary>
		/// Create and apply an individual column based on the passed in data happening after the column is initially created.
		/// </summary>
		/// <param name="colData">Data Source grid state data.</param>
		/// <param name="addedColumns">List of currently added property definitions.</param>
		protected override void ApplyIndividualColumnData(GridColumnData colData, ArrayList addedColumns)
		{
			// Saved column state can name properties the provider no longer defines; those columns
			// are silently skipped rather than created.
			if (base.PropertyProvider.Definitions[colData.PropertyKey] == null)
			{
				//The definition does not exist - don't add so we're not throwing a bunch of missing definition errors.
				return;
			}

			base.ApplyIndividualColumnData (colData, addedColumns);
		}
	}
}
