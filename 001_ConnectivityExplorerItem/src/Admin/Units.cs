/*
 * Static pass-throughs from admin code to the ItemServices singleton. They cover creating,
 * reading, updating and deleting units of measure, and listing a unit's family, all units or the
 * base units. Results and exceptions come straight from the service.
 */
using System.Collections.Generic;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item.Admin
{
	public class Units
	{
		public static void DeleteUnitOfMeasure(long uomID)
		{
			ItemServices.Instance.DeleteUnitOfMeasure(uomID);
		}

		public static UnitOfMeasure CreateUnitOfMeasure(UnitOfMeasure UofM)
		{
			// Returns the object the service gives back, not the argument passed in.
			return ItemServices.Instance.AddUnitOfMeasure(UofM);
		}

		public static void EditUnitOfMeasure(UnitOfMeasure UofM)
		{
			ItemServices.Instance.UpdateUnitOfMeasure(UofM);
		}

		public static UnitOfMeasure GetUnitOfMeasure(long uomId)
		{
			return ItemServices.Instance.GetUnitOfMeasure(uomId);
		}

		public static List<UnitOfMeasure> GetUnitOfMeasureFamily(long uomId)
		{
			return ItemServices.Instance.GetUnitOfMeasureFamily(uomId);
		}

		public static List<UnitOfMeasure> GetAllUnitsOfMeasure()
		{
			return ItemServices.Instance.GetAllUnitsOfMeasure();
		}

		public static List<UnitOfMeasure> GetBaseUnitsOfMeasure()
		{
			return ItemServices.Instance.GetAllBaseUnitsOfMeasure();
		}
	}
}
