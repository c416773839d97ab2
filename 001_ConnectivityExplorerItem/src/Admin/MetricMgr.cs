/*
 * Keeps two in-memory caches of units of measure keyed by Id, one for all units and one for base
 * units, each filled from the Units service the first time it is read while empty. Creating or
 * deleting a unit calls the service and then empties both caches so the next read reloads them. A
 * unit's BaseUofMSymbol is copied from the base-unit cache, so base units must be loaded first for
 * those symbols to be filled.
 */
using System.Collections.Generic;
using Connectivity.Request.Foundation.Requests;
using Connectivity.Services.Item;
using Connectivity.Common;
using Connectivity.Common.Vault;

namespace Connectivity.Explorer.Item.Admin
{
	public class MetricMgr
	{
		/// <summary>
		/// Every unit by Id; an empty dictionary counts as not loaded, so the next
		/// GetAllUnitsOfMeasure call refills it.
		/// </summary>
		private Dictionary<long, UnitOfMeasure> m_allUnitsList = new Dictionary<long, UnitOfMeasure>();
		/// <summary>
		/// Base units by Id; their Abbreviation becomes BaseUofMSymbol on other units.
		/// </summary>
		private Dictionary<long, UnitOfMeasure> m_baseUnitsList = new Dictionary<long, UnitOfMeasure>();

		public MetricMgr()
		{
		}

		public void Clear()
		{
			m_allUnitsList.Clear();
			m_baseUnitsList.Clear();
		}

		#region GetData

		public void DeleteUnitOfMeasure(long uomID)
		{
			Units.DeleteUnitOfMeasure(uomID);
            //force refresh of this when it is required next
            m_allUnitsList.Clear();
            m_baseUnitsList.Clear();
		}

		public UnitOfMeasure CreateUnitOfMeasure(UnitOfMeasure UofM)
		{
			UnitOfMeasure uom = Units.CreateUnitOfMeasure(UofM);
            //force refresh of this when it is required next
            m_allUnitsList.Clear();
            m_baseUnitsList.Clear();
			return uom;
		}

		public void EditUnitOfMeasure(UnitOfMeasure UofM)
		{
			Units.EditUnitOfMeasure(UofM);
		}

		// Return single UOM
		public UnitOfMeasure GetUnitOfMeasure( long uomId )
		{
			if( m_allUnitsList.ContainsKey(uomId ) )
			{
				return m_allUnitsList[uomId];
			}
			else
			{
				// A miss goes to the service on every call, and the result is not added to the
				// cache.
				return Units.GetUnitOfMeasure( uomId );
			}
			
		}

		public List<UnitOfMeasure> GetUnitOfMeasureFamily( long uomId )
		{
		   List<UnitOfMeasure> uomList = Units.GetUnitOfMeasureFamily( uomId );
           foreach( UnitOfMeasure u in uomList )
           {
               u.BaseUofMSymbol = GetBaseUnitsOfMeasureSymbolById( u.BaseUnitOfMeasureId );
           }
           return uomList; 
           
		}
		#endregion

		#region IMetric cache

		public List<UnitOfMeasure> GetAllUnitsOfMeasure()
		{
            if (m_allUnitsList == null || m_allUnitsList.Count == 0)
            {
                this.SetUnitList(Units.GetAllUnitsOfMeasure() );
            }

            // A new list is returned, so callers can add or remove entries without touching the
            // cache, though the unit objects are shared with it.
            return new List<UnitOfMeasure>(m_allUnitsList.Values);
		}

		public List<UnitOfMeasure> GetBaseUnitsOfMeasure()
		{
			if( m_baseUnitsList == null || m_baseUnitsList.Count == 0 )
			{
				SetBaseUnitList( Units.GetBaseUnitsOfMeasure() );
			}

			return new List<UnitOfMeasure>( m_baseUnitsList.Values );
		}

		#endregion
      
		#region Internal
		/// <summary>
		/// Returns null when the base unit is not cached, including while the base-unit cache is
		/// still empty.
		/// </summary>
		internal string GetBaseUnitsOfMeasureSymbolById( long baseUofMId )
		{
			if( m_baseUnitsList.ContainsKey( baseUofMId ) )
			{
				UnitOfMeasure uofM = m_baseUnitsList[baseUofMId] as UnitOfMeasure;
				return uofM.Abbreviation;
			}
			return null;
		}

		internal void SetUnitList(List<UnitOfMeasure> unitList)
		{
			foreach( UnitOfMeasure uofM in unitList )
			{
                uofM.BaseUofMSymbol = GetBaseUnitsOfMeasureSymbolById(uofM.BaseUnitOfMeasureId);
				// Dictionary.Add throws ArgumentException if two units share an Id or if this runs
				// again without the cache being cleared.
				m_allUnitsList.Add( uofM.Id, uofM );
			}
		}

		internal void SetBaseUnitList( List<UnitOfMeasure> unitList )
		{
			foreach( UnitOfMeasure uofM in unitList )
			{
				m_baseUnitsList.Add( uofM.Id, uofM );
			}
		}
		#endregion
	}
}
