/*
 * Turns item data fetched through the request executor and item services into display strings for
 * the item explorer, and checks item revisions against property constraints. Lifecycle state names
 * come from a static cache that ItemStateName fills on first use and RefreshLifeCycleCache
 * rebuilds, while category and editability lookups issue a fresh request on each call. Requests go
 * through RequestRuntimeManager's executor, after which the code reads each request's Result.
 * IsValidRevision gathers Title, Description and user-defined properties, tests each against its
 * constraints, and joins the failures into one message.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using Connectivity.ClientShared.Doc.Presentation.API;

using Connectivity.Common;
using Connectivity.Common.Vault;

using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Foundation.Requests;

using Connectivity.Explorer.Document.Objects;
using Connectivity.Services.Item;
using Connectivity.Services.LifeCyclesAndRevisions;


namespace Connectivity.Explorer.Item
{
	public class ItemUI
	{
        /// <summary>
        /// Keyed by lifecycle definition Id. It is null until RefreshLifeCycleCache first runs,
        /// after which the same instance is cleared and refilled, and it also serves as the lock
        /// object for that refill.
        /// </summary>
        private static Dictionary<long, LifeCycleDefinition> m_lifeCycleIdToLocalizedName;

		public static readonly long LifeCycleDef_WIP_StateId = 0;
		public static readonly long LifeCycleDef_InReview_StateId = 1;
		public static readonly long LifeCycleDef_Released_StateId = 2;
		public static readonly long LifeCycleDef_Obsolete_StateId = 3;

		/// <summary>
		/// Looks up categoryId among the ITEM categories on every call. If the request throws, the
		/// error is shown to the user and the method falls through to the unknown string rather
		/// than propagating.
		/// </summary>
		public static string ItemCategoryName(int categoryId)
		{
			EntityCategory category = null;

            try
            {
                // Request the available categories from Vault
                GetAvailableCategories aRequest = new GetAvailableCategories("ITEM");
                RequestRuntimeManager.Instance.RequestExecutor.Execute(aRequest);

                List<EntityCategory> EntityCategories = aRequest.Result;
                // Find returns null when no category has this ID, which leads to the unknown
                // string below.
                category = EntityCategories.Find(delegate(EntityCategory c) { return c.ID == categoryId; });
            }
            catch (Exception ex)
            {
                CommonMessageBox.Show(ex);
            }
			
			if( category != null && category.Name != null )
				return category.Name;
			return Resource.IDS_UNKNOWN;
		}

        /// <summary>
        /// Rebuilds the cache in place. Clearing first drops definitions that no longer come back.
        /// If the service call throws, the cache ends up empty rather than stale, so every state
        /// name reads as unknown until the next refresh.
        /// </summary>
        public static void RefreshLifeCycleCache()
        {
            if( m_lifeCycleIdToLocalizedName == null )
        {
                m_lifeCycleIdToLocalizedName = new Dictionary<long, LifeCycleDefinition>();
            }
            lock (m_lifeCycleIdToLocalizedName)
            {
                m_lifeCycleIdToLocalizedName.Clear();
                List<LifeCycleDefinition> states = null;
                try
                {
                    states = ItemServices.Instance.GetLifeCycleDefinitions( );
                }
                catch (Exception)
                {
                    states = new List<LifeCycleDefinition>();
                }
                foreach (LifeCycleDefinition state in states)
                {
                    // Indexer assignment, so a repeated Id keeps the last definition instead of
                    // throwing as Add would.
                    m_lifeCycleIdToLocalizedName[state.Id] = state;
                }
            }
        }

		/// <summary>
		/// Only the first call loads the cache; later calls read it as is. An id missing from it
		/// returns the unknown string until RefreshLifeCycleCache runs again.
		/// </summary>
		public static string ItemStateName(long itemState)
		{
            if (m_lifeCycleIdToLocalizedName == null)
            {
                RefreshLifeCycleCache();
            }
            if (m_lifeCycleIdToLocalizedName.ContainsKey(itemState))
                return m_lifeCycleIdToLocalizedName[itemState].Name;
            return Resource.IDS_UNKNOWN;
        }

		/// <summary>
		/// Any enum value not tested here maps to the unknown string.
		/// </summary>
		public static string ItemEffectivity(LifeCycleControlledEffectivity itemEffectivity)
		{
			string strItemEffectivity;

			if( itemEffectivity == LifeCycleControlledEffectivity.Effective )
				strItemEffectivity = Resource.IDS_EFFECTIVE_DISPLAY;
			else if( itemEffectivity == LifeCycleControlledEffectivity.Expired )
				strItemEffectivity = Resource.IDS_EXPIRED_DISPLAY;
			else if( itemEffectivity == LifeCycleControlledEffectivity.NotEffective )
				strItemEffectivity = Resource.IDS_NOTEFFECTIVE_DISPLAY;
			else if( itemEffectivity == LifeCycleControlledEffectivity.Pending )
				strItemEffectivity = Resource.IDS_PENDING_DISPLAY;
			else if( itemEffectivity == LifeCycleControlledEffectivity.Superceded )
				strItemEffectivity = Resource.IDS_SUPERSEDED_DISPLAY;
			else
				strItemEffectivity = Resource.IDS_UNKNOWN;

			return strItemEffectivity;
		}

		public static string ItemIsProduct( bool bIsProduct)
		{
			if (bIsProduct)
				return Resource.IDS_YES;
			
			return Resource.IDS_NO;
		}

		/// <summary>
		/// Inverse of ItemIsProduct. Only a string equal to the localized yes text under
		/// CompareTo's culture-sensitive comparison gives true; the localized no text and anything
		/// else give false. isProduct must not be null.
		/// </summary>
		public static bool ItemIsProductBool(string isProduct)
		{
			if (isProduct.CompareTo(Resource.IDS_YES) == 0)
				return true;

			return false;
		}
		// Handles Yes/No values of booleans
		public static String GetDisplayValue(object value, PropertyDefinition.EDataType datatype)
		{
			// A failed conversion, such as text that is not a date for a DateTime property, is
			// caught and shown as an empty string, the same as a null value.
			try
			{
				if (value != null)
				{
					string displayValue = string.Empty;

					switch (datatype)
					{
						case PropertyDefinition.EDataType.DateTime:
							DateTime dateTimeValue = Convert.ToDateTime(value);
							// "d" is the current culture's short date pattern, so the time of day
							// is dropped and the order of day, month and year follows the culture.
							displayValue = dateTimeValue.ToString("d");
							break;

						case PropertyDefinition.EDataType.Bool:
							bool boolValue = Convert.ToBoolean(value);
							displayValue = boolValue ? Resource.IDS_YES : Resource.IDS_NO;
							break;

						default:
							displayValue = value.ToString();
							break;
					}

					return displayValue;
				}

				return string.Empty;
			}
			catch
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Produces one localized sentence describing a constraint. A null value, an unmatched
		/// case-sensitivity value, or a constraint type not listed here all yield an empty string.
		/// </summary>
		public static string ConstraintDisplay(PropertyConstraint constraint)
		{
			string restrictionString = string.Empty;

			object value = constraint.ConstraintValue;

			if ( value == null )
				return restrictionString;

			// Upper-cased, and compared with the upper-cased enum names, so any case matches.
			string upperValue = value.ToString().ToUpper();

			switch( constraint.ConstraintType )
			{
				// String constraints
				case PropertyConstraintType.StringMinLength:
					// The raw ConstraintValue, not upperValue, is passed to the format, so numbers
					// and dates keep their own formatting.
					restrictionString = string.Format(Resource.IDS_CONSTRAINT_RESTRICTION_MINLENGTH, constraint.ConstraintValue );
					break;

				case PropertyConstraintType.StringMaxLength:
					restrictionString = string.Format(Resource.IDS_CONSTRAINT_RESTRICTION_MAXLENGTH, constraint.ConstraintValue );
					break;

				case PropertyConstraintType.StringCaseSensitivity:
					// Example: a value of "forceuppercase" becomes "FORCEUPPERCASE", which matches
					// the upper-cased ForceUpperCase name.
					if(upperValue == CaseSensitivityConstraint.CaseSensitivity.ForceUpperCase.ToString().ToUpper())
						restrictionString = String.Format(Resource.IDS_CONSTRAINT_RESTRICTION_CASE, Resource.IDS_ITEM_CONSTRAINT_UPPERCASE);
					else if(upperValue == CaseSensitivityConstraint.CaseSensitivity.ForceLowerCase.ToString().ToUpper())
						restrictionString = String.Format(Resource.IDS_CONSTRAINT_RESTRICTION_CASE, Resource.IDS_ITEM_CONSTRAINT_LOWERCASE);
					else if(upperValue == CaseSensitivityConstraint.CaseSensitivity.ForceSentenceCase.ToString().ToUpper())
						restrictionString = String.Format(Resource.IDS_CONSTRAINT_RESTRICTION_CASE, Resource.IDS_ITEM_CONSTRAINT_SENTENCECASE);
					else if(upperValue == CaseSensitivityConstraint.CaseSensitivity.ForceNameCase.ToString().ToUpper())
						restrictionString = String.Format(Resource.IDS_CONSTRAINT_RESTRICTION_CASE, Resource.IDS_ITEM_CONSTRAINT_NAMECASE);
					break;

					// Numeric Constraints
				case PropertyConstraintType.MinValue:
					restrictionString = string.Format(Resource.IDS_CONSTRAINT_RESTRICTION_MINVALUE, constraint.ConstraintValue );
					break;

				case PropertyConstraintType.MaxValue:
					restrictionString = string.Format(Resource.IDS_CONSTRAINT_RESTRICTION_MAXVALUE, constraint.ConstraintValue );
					break;

					// Date constraints
				case PropertyConstraintType.MinDateTime:
					restrictionString = string.Format(Resource.IDS_CONSTRAINT_RESTRICTION_MINDATE, constraint.ConstraintValue );
					break;

				case PropertyConstraintType.MaxDateTime:
					restrictionString = string.Format(Resource.IDS_CONSTRAINT_RESTRICTION_MAXDATE, constraint.ConstraintValue );
					break;

					// Other constraints
				case PropertyConstraintType.ValueRequired:
					// These two types ignore the value itself, though a null value has already
					// returned early above.
					restrictionString = Resource.IDS_CONSTRAINT_VALUE_REQUIRED;
					break;

				case PropertyConstraintType.StringListOfValues:
					restrictionString = Resource.IDS_CONSTRAINT_RESTRICTION_LISTOFVALUES;
					break;
			}

			return restrictionString;
		}

		public static bool IsPropertyEditable(string providerSysName, PropertyDefinition propDef)
		{
			// With no provider there is nothing to ask, so the property is treated as editable
			// without a request.
			if (string.IsNullOrEmpty(providerSysName))
				return true;

			IsPropertyInstanceEditable request = new IsPropertyInstanceEditable("ITEM", providerSysName, propDef);
			RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
			return request.Result;
		}

		/// <summary>
		/// Returns false, with errText listing each failing property. errText stays empty when all
		/// properties pass; a property whose definition cannot be found by id is skipped rather
		/// than counted as a failure.
		/// </summary>
		public static bool IsValidRevision(ItemRevisionExplorerObject itemRev, out string errText)
		{
			EntityCategory category = Connectivity.Explorer.Foundation.FoundationRequestWrapper.GetCategoryFromId(itemRev.ItemRevision.CategoryId);
			// Each restriction message goes on its own line, indented three spaces under its
			// property's heading.
			string newLine = Environment.NewLine + "   ";
			
			bool valid = true;
			errText = string.Empty;

			List<ItemProperty> propList = itemRev.UDPs.GetPropertyList();
			List<PropertyItem> propItems = new List<PropertyItem>();

#region Check for required Item and CO properties
			//Create Title item
			PropertyDefinition itemTitlePropDef = itemRev.PropertyProvider.GetPropertyDefinition( "Title(Item,CO)" );
			// Title and Description are added ahead of the user-defined properties, so their
			// failures are reported first.
			propItems.Add( new PropertyItem( itemRev.ItemRevision.IterationID, itemTitlePropDef, itemRev.ItemRevision.Title));
			//Create Description item
			itemTitlePropDef = itemRev.PropertyProvider.GetPropertyDefinition( "Description(Item,CO)" );
			propItems.Add( new PropertyItem( itemRev.ItemRevision.IterationID, itemTitlePropDef, itemRev.ItemRevision.Description));
#endregion

			//Foreach record in the user defined property list 
			foreach(ItemProperty prop in propList)
				propItems.Add( prop.PropertyItem );
			if ( propItems.Count > 0 )
			{
				StringBuilder sb = new StringBuilder();
				foreach(PropertyItem propItem in propItems)
				{
					// Definitions are looked up by id for the ITEM entity; a property whose id
					// yields no definition is not tested.
					PropertyDefinition propDef = Foundation.FoundationRequestWrapper.GetPropertyDefinitionFromId( "ITEM", propItem.PropertyDefinitionID );
					if( propDef != null)
					{
						StringBuilder tempErrText = new StringBuilder();
						bool constraintErrorExists = false;
						// Create the request
						TestForConstraintViolation request = new TestForConstraintViolation(propDef, category, propItem.Value, false);
						// Execute the request
						Connectivity.Common.RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
						// Check the result
						if (!request.Result.Result)
						{
							constraintErrorExists = true;
							// Example: a failed maximum-length check appends a newline, three
							// spaces and the restriction message returned by the request.
							tempErrText.Append(newLine + request.Result.RestrictionMessage);
						}
						// Finish this out by stuffing this text into the string builder to return
						if (constraintErrorExists)
						{
							// The heading uses the display name from the revision's own property
							// provider, not the definition that was used for the test.
							PropertyDefinition pd = itemRev.PropertyProvider.GetPropertyDefinition( propItem.PropertyDefinitionID );
							string temp = string.Format(Resource.IDS_ITEM_NOT_COMPLIANCE_POLICY, pd.DisplayName );
							

							// The separator goes only between entries. For two failing properties,
							// errText reads: heading one, its indented message, a newline, heading
							// two, its indented message, with no trailing newline.
							if (sb.Length > 0)
								sb.Append( Environment.NewLine );
							sb.Append( temp );
							sb.Append( tempErrText.ToString() );
							valid = false;
						}
					}
				}
				errText = sb.ToString();
			}
			
			return valid;
		}
	}
}
