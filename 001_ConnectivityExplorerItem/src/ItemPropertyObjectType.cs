/*
 * Builds the item column definitions for ItemUIObject rows. These are the active item property
 * definitions from ItemDataMgr, minus VersionNumber, plus three internal fields for associated
 * file, associated file version and BOM order. The constructor creates a PropertyProvider and
 * wires it to this object for both definitions and values. Value retrieval returns an empty
 * result, and the display hooks return null or do nothing.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Connectivity.ClientShared.Doc.Presentation.API;
using Connectivity.ClientShared.Doc.Util;
using Connectivity.Common;
using Connectivity.Common.Util;
using Connectivity.Explorer.Document.Objects;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.Framework.PropertyProvider;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Foundation.Requests;
using Autodesk.Connectivity.WebServices;
using Connectivity.Services.Item;
using DevExpress.Utils;

namespace Connectivity.Explorer.Item
{
	public class ItemPropertyObjectType : IExplorerObjectType, IPropertyValueProvider, IPropertyDefinitionProvider
	{

        /// <summary>
        /// Set and read only through DataMgr; LoadDefinitions goes through ItemDataMgr.Instance,
        /// not this field.
        /// </summary>
        private ItemDataMgr m_itemDataMgr;
		private PropertyProvider m_provider;


  #region Constructors

		public ItemPropertyObjectType()
		{
			m_provider = new PropertyProvider( typeof( ItemUIObject ) );
			m_provider.DefinitionProvider = this;
			m_provider.ValueProvider = this;
			m_provider.Name = Resource.IDS_ITEM_FIELDS;
		}
		#endregion 
		#region IExplorerObjectType
		public PropertyProvider PropertyProvider { get { return m_provider; } }

		public override System.Type Type { get { return typeof( ItemUIObject ); } }
  
    public System.Drawing.Image GetPropertyHeaderImage( PropertyDefinition propDef )
    {
      return null; 
    }

    public void ModifyCellStyle( IExplorerObject explorerObject, PropertyDefinition propDef, object cellValue, AppearanceObject appearance)
    {
    }

    public System.Type GetPersistentGridStateType( string context )
    {
      return null;
    }

    #endregion

    #region IPropertyValueProvider Members

    /// <summary>
    /// Runs GetPropertyValues(args) and reports its output with args.Definitions as one progress
    /// update at 100 percent.
    /// </summary>
    public void GetPropertyValues(BackgroundWorker worker, PropertyRetrievalArguments args)
		{
			PropertyRetrievalIncrementalResults results =
				new PropertyRetrievalIncrementalResults( GetPropertyValues( args ), args.Definitions );
			worker.ReportProgress( 100, results );
		}

		/// <summary>
		/// Returns a new empty PropertyRetrievalValues without reading args.
		/// </summary>
		public PropertyRetrievalValues GetPropertyValues( PropertyRetrievalArguments args )
		{
			PropertyRetrievalValues values = new PropertyRetrievalValues();

			return values;
		}

		public IPropertyEditor PropertyEditor
		{
			get
			{
				return null;
			}
			set
			{
			}
		}

		public string GetCellTextOverride( IExplorerObject explorerObject, PropertyDefinition propDef,
			string strCurrentValue, object currentValue)
		{
			return null;
		}

		public string GetDataTip( IExplorerObject explorerObject, PropertyDefinition propDef, object currentCellValue, string strCurrentValue)
		{
			return null;
		}

		public PropertyDefinitionDictionary LoadDefinitions()
		{
			PropertyDefinitionDictionary defs = new PropertyDefinitionDictionary();

            // If this returns null, the server definitions are skipped, but the three internal
            // definitions below are still added.
            var allPropDefs = ItemDataMgr.Instance.GetAllItemPropertyDefinitions();
            if( allPropDefs != null)
            {
                foreach( var itemPropDef in allPropDefs)
                {
                    // Inactive definitions and the one whose SystemName is VersionNumber are left
                    // out; the rest are stored by their Id through the indexer.
                    if( itemPropDef.Active && itemPropDef.SystemName != "VersionNumber")
                        defs[ itemPropDef.Id ] = itemPropDef;
                }
            }
		
			//// Item File Associations
			PropertyDefinition propDef = new PropertyDefinition( 0, null, "ItemAssocFile{Internal}", ItemPropertyDefinitionIdentifiers.PROP_ITEM_ASSOCFILENAME_NAME);
			// These internal definitions use Id 0 and a name tagged {Internal}, mapped to
			// ItemPropertyDefinitionIdentifiers constants; they are added with Add after the
			// server definitions.
			defs.Add( propDef );
			propDef = new PropertyDefinition( 0, null, "ItemAssocFileVersion{Internal}", ItemPropertyDefinitionIdentifiers.PROP_ITEM_ASSOCFILEVERSION_NAME);
			defs.Add( propDef );
			propDef = new PropertyDefinition( 0, null, "ItemBomOrder{Internal}", ItemPropertyDefinitionIdentifiers.PROP_ITEM_BOMORDER_NAME );
			defs.Add( propDef );
			return defs;
		}

		public void ClearDynamicPropertyValues( IList<IExplorerObject> explorerObjects )
		{
		}
#endregion

		/// <summary>
		/// Holds an ItemDataMgr for callers; nothing in this class reads it.
		/// </summary>
		public ItemDataMgr DataMgr
		{
			set
			{
				m_itemDataMgr = value;
			}
			get
			{
				return m_itemDataMgr;
			}
		}
		}

	}
