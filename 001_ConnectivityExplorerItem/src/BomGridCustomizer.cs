using System;
using System.Windows.Forms;

using DevExpress.XtraGrid;

using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Framework.GridState;

namespace Connectivity.Explorer.Item
{
	/// <summary>
	/// Specific customizer for the Item BOM Grid.
	/// </summary>
	public class BomGridCustomizer : GridDevExpressCustomizer
	{
		//Event fired when the customizer has made all changes to the grid - don't do anything in the app after this event.
		public event EventHandler CustomizerApplied;

		public BomGridCustomizer(GridControl gridControl, string contextName)
			: base(gridControl, contextName)
		{
			// Only falls back to the item provider when the base constructor left none set.
			if (m_propertyProvider == null)
			{
                m_propertyProvider = ExplorerApp.PropertyManager.GetProviderCache(typeof(ItemUIObject));
			}
		}

		/// <summary>
		/// Apply the changes from the objects in the controller to the managed grid.
		/// </summary>
		/// <param name="updateType">Grid controller update type (new list, addedObject etc)</param>
		protected override void DoApply(UpdateType updateType)
		{
			// The base apply must finish first so handlers see the grid in its final state.
			base.DoApply(updateType);
			if (CustomizerApplied != null)
			{
				// Raised after every apply, whatever the update type.
				CustomizerApplied(this, new EventArgs());	
			}
		}
	}
}
