/*
 * Supplies property-grid support for items. Register adds one shared instance for two object
 * types, and GetBoundObject wraps either type in an ItemVerticalGridBoundObject. GetWildcards
 * groups the selected bound objects by category and builds one labelled entry per category from
 * the server's ITEM categories. EditProperties collects the explorer objects and runs
 * EditPropertiesCommand. BulkLoadPropertyValues delegates to the shared document loader, using
 * GetEntityFromObject as the entity accessor; for a single selection it also attaches compliance
 * failures.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Collections.Generic;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Common;
using Connectivity.Request.Runtime;
using Connectivity.Request.Foundation.Requests;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Explorer.Foundation;
using Connectivity.Request.Item.Exceptions;
using Connectivity.Request.Common;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
	public class ItemVerticalGridProvider : IVerticalGridProvider
	{
		#region static member

		public static void Register()
		{
			ItemVerticalGridProvider instance = new ItemVerticalGridProvider();
			// The same instance is registered under two type keys, so both object types resolve to
			// this provider.
			CommonApp.Instance.Services.Add<IVerticalGridProvider, Type>(instance, typeof(ItemRevisionExplorerObject));
			CommonApp.Instance.Services.Add<IVerticalGridProvider, Type>(instance, typeof(ItemUIObject));
		}

		#endregion

		#region IVerticalGridProvider Members

		public virtual VerticalGridBoundObject GetBoundObject(Object explorerObject)
		{
			if (explorerObject is ItemRevisionExplorerObject)
			{
				ItemRevisionExplorerObject item = explorerObject as ItemRevisionExplorerObject;
				return new ItemVerticalGridBoundObject(item);
			}
			else if (explorerObject is ItemUIObject)
			{
				// An ItemUIObject is unwrapped to its ItemRevision, so both branches produce the
				// same bound-object type.
				ItemRevisionExplorerObject item = ((ItemUIObject)explorerObject).ItemRevision;
				return new ItemVerticalGridBoundObject(item);
			}
			// Objects of any other type get no bound object.
			return null;
		}

		public IList<WildcardListItem> GetWildcards(IList<VerticalGridBoundObject> typeConverters)
		{
			List<WildcardListItem> list = new List<WildcardListItem>();
			// Keyed by category ID, each list holds that category's bound objects in selection
			// order; bound objects of other types are skipped.
			Dictionary<long, List<VerticalGridBoundObject>> cats = new Dictionary<long, List<VerticalGridBoundObject>>();

			foreach (VerticalGridBoundObject boundItem in typeConverters)
			{
				if (boundItem is ItemVerticalGridBoundObject)
				{
					ItemVerticalGridBoundObject itemBoundObject = (boundItem as ItemVerticalGridBoundObject);

					List<VerticalGridBoundObject> catList;
					if (cats.ContainsKey(itemBoundObject.ItemRevision.CategoryId))
					{
						catList = cats[itemBoundObject.ItemRevision.CategoryId];
					}
					else
					{
						catList = new List<VerticalGridBoundObject>();
						cats[itemBoundObject.ItemRevision.CategoryId] = catList;
					}
					catList.Add(boundItem);
				}
			}

			// The category request is made only when at least one item bound object was found; an
			// empty selection sends no request.
			if (cats.Count >= 1)
			{
				GetAvailableCategories request = new GetAvailableCategories("ITEM");
				Common.RequestRuntimeManager.Instance.RequestExecutor.Execute(request);

				foreach (var categoryKV in cats)
				{
					// Each category ID is searched for in the returned list. For example, three
					// objects in category 5 and one in category 9 give two entries with counts 3
					// and 1, and an ID missing from the result gives no entry.
					foreach (var category in request.Result)
					{
						if (category.ID == categoryKV.Key)
						{
							list.Add(new WildcardListItem(string.Format(Resource.MultipleItemsSelectedForPropertyControl, category.Name, categoryKV.Value.Count), categoryKV.Value));
							break;
						}
					}
				}
			}
			
			return list;
		}

		public bool CanEditProperties(IList<VerticalGridBoundObject> boundObjects)
		{
			// Returns true for any non-empty list, whatever it contains.
			bool canEdit = boundObjects != null && boundObjects.Count > 0;

			return canEdit;
		}

		public bool SupportsSelectedPropertyEditing
		{
			get { return true; }
		}

		public bool SupportsHeterogeneousEdits
		{
			get { return false; }
		}

		public void EditProperties(IList<VerticalGridBoundObject> boundObjects, List<PropertyDefinition> specificProperties)
		{
			IList<IExplorerObject> itemObjects = new List<IExplorerObject>();

			foreach (VerticalGridBoundObject boundItem in boundObjects)
			{
				// Only bound objects wrapping an ItemRevisionExplorerObject reach the command; all
				// others are dropped silently.
				if (boundItem.BoundObject is ItemRevisionExplorerObject)
				{
					itemObjects.Add((ItemRevisionExplorerObject)boundItem.BoundObject);
				}
			}

			EditPropertiesCommand command = new EditPropertiesCommand(itemObjects, specificProperties);
			command.Execute();
		}

		public void BulkLoadPropertyValues(IList<VerticalGridBoundObject> boundObjects, List<string> propertiesToIgnore, int maxObjectsPerRequest)
		{
			Document.VerticalGridLoadingUtilities.BulkLoadPropertyValues("ITEM", GetEntityFromObject, boundObjects, propertiesToIgnore, maxObjectsPerRequest);

			// Compliance failures are fetched only when exactly one object is loaded; with more
			// than one, Failures is left untouched.
			if (boundObjects.Count == 1)
			{
				var vgbo = boundObjects[0] as ItemVerticalGridBoundObject;
				if (vgbo != null)
				{
					var failures = Explorer.Foundation.FoundationRequestWrapper.GetPropertyComplianceFailures(vgbo.ItemRevision);
					boundObjects[0].Failures = failures;
				}
			}
		}

		private IEntity GetEntityFromObject(VerticalGridBoundObject boundObject)
		{
			// Returns null for bound objects that are not item bound objects.
			var doccyBoundObj = boundObject as ItemVerticalGridBoundObject;
			if (doccyBoundObj != null)
			{
				return doccyBoundObj.ItemRevision;
			}

			return null;
		}

		#endregion
	}
}
