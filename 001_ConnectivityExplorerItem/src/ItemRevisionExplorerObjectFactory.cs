/*
 * Builds item revision explorer objects for batch plotting from a plot identity. A non-empty
 * PlotObjectUri is resolved through a request; otherwise PlotId is looked up as an item iteration
 * ID. The method returns null when nothing resolves to an ItemRevision, and also when any
 * exception occurs, because the empty catch absorbs all errors.
 */
using Connectivity.Common.BatchPlot;
using Connectivity.Request.Common;
using Connectivity.Request.Common.Request.ObjectResolver;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
	public class ItemRevisionExplorerObjectFactory : IPlotableObjectFactory
	{
		#region IPlotableObjectFactory

		public IPlotable Create(PlotableObjectIdentity identity, PlotableObjectSettings settings)
		{
			ItemRevisionExplorerObject returnValue = null;

			try
			{
				ItemRevision itemRevision = null;

				if (!string.IsNullOrEmpty(identity.PlotObjectUri))
				{
					var resolver = new ResolveObject(identity.PlotObjectUri);
					Common.RequestRuntimeManager.Instance.RequestExecutor.Execute(resolver);
					// A resolved object of another type becomes null through the as cast, and no
					// explorer object is created.
					itemRevision = resolver.Result as ItemRevision;
				}
				else
				{
					itemRevision = ItemServices.Instance.GetItemRevisionByItemIterationId(identity.PlotId);
				}

				if (itemRevision != null)
				{
					returnValue = new ItemRevisionExplorerObject(itemRevision);
				}
			}
			catch
			{

			}

			return returnValue;
		}

		#endregion
	}
}
