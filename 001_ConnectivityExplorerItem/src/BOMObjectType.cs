/*
 * Supplies three internal BOM field definitions (quantity, detail Id and latest-obsolete flag) for
 * ItemUIObject rows through a PropertyProvider that uses this object as both its definition source
 * and its value source. The value side returns an empty result, and the display hooks return null
 * or do nothing. The type therefore adds column definitions but no values, images, styles or
 * tooltips of its own.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Connectivity.ClientShared.Doc.Presentation.API;
using Connectivity.ClientShared.Doc.Util;
using Connectivity.Common;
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
	public class BOMObjectType: IExplorerObjectType, IPropertyDefinitionProvider, IPropertyValueProvider
	{
		private PropertyProvider m_provider;

  #region Constructors
    
      /// <summary>
      /// The provider is pointed back at this instance, so the framework calls LoadDefinitions and
      /// GetPropertyValues here; its Name comes from the BOM-fields resource string.
      /// </summary>
      public BOMObjectType()
		{
			m_provider = new PropertyProvider( typeof(ItemUIObject) );
			m_provider.DefinitionProvider = this;
			m_provider.ValueProvider = this;
			m_provider.Name = Resource.IDS_ITEM_BOM_FIELDS;

		}
  #endregion

  #region IExplorerObjectType
      public PropertyProvider PropertyProvider { get { return m_provider; } }

      public override System.Type Type { get { return typeof(ItemUIObject); } }
  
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
      /// Background variant: wraps the synchronous result with the requested definitions and
      /// reports it as a single progress step at 100 percent.
      /// </summary>
      public void GetPropertyValues(BackgroundWorker worker, PropertyRetrievalArguments args)
		{
			PropertyRetrievalIncrementalResults results = new PropertyRetrievalIncrementalResults(GetPropertyValues(args),args.Definitions);
			worker.ReportProgress(100, results);
        }

        /// <summary>
        /// Returns a new, empty PropertyRetrievalValues; nothing in args is read.
        /// </summary>
        public PropertyRetrievalValues GetPropertyValues(PropertyRetrievalArguments args)
        {
			PropertyRetrievalValues values = new PropertyRetrievalValues();

			return values;
		}

		/// <summary>
		/// No editor is exposed; assigned values are discarded.
		/// </summary>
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

		public string GetCellTextOverride( IExplorerObject explorerObject, PropertyDefinition propDef, string strCurrentValue, object currentValue)
		{
			return null;
		}

		public string GetDataTip( IExplorerObject explorerObject, PropertyDefinition propDef, object currentCellValue, string strCurrentValue)
		{
			return null;
		}

		/// <summary>
		/// Each definition is built with Id 0, a null second argument and an internal name tagged
		/// {Internal}, paired with its ItemPropertyDefinitionIdentifiers constant.
		/// </summary>
		public PropertyDefinitionDictionary LoadDefinitions()
		{
			PropertyDefinitionDictionary defs = new PropertyDefinitionDictionary();
			
			// Item BOM Fields
			PropertyDefinition propDef = new PropertyDefinition(0, null, "ItemQty{Internal}", ItemPropertyDefinitionIdentifiers.PROP_ITEM_QTY_NAME);
			defs.Add(propDef);
			propDef = new PropertyDefinition(0, null, "ItemDetailId{Internal}", ItemPropertyDefinitionIdentifiers.PROP_ITEM_DETAILID_NAME);
			defs.Add(propDef);
            PropertyDefinition itemLatestObsoleteDefs = new PropertyDefinition(0, null, "LatestObsolete{Internal}", ItemPropertyDefinitionIdentifiers.PROP_ITEM_LATEST_OBSOLETE_NAME);
            defs.Add(itemLatestObsoleteDefs);
            

			return defs;
		}

		public void ClearDynamicPropertyValues( IList<IExplorerObject> explorerObjects )
		{
		}
		#endregion
		}

	}
