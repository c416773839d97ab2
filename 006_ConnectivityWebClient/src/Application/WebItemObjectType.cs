/*
 * Gives the explorer one type for item revisions, backed by an ItemGateway that is built from the
 * connection given to the constructor. The tree type fixed at construction decides which property
 * definitions are loaded. Most members pass straight through to the gateway, and some first drop
 * the thumbnail property id. GetExplorerObjectProperties builds the displayed values in several
 * steps. It fetches non-internal properties from the gateway in one batch. It then adds internal
 * ones from ItemRevision fields, formats date values using the culture from the request's
 * Accept-Language header, and finally appends effectivity names fetched in a second gateway call.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Autodesk.DataManagement.Client.Framework.Vault;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;

using Connectivity.WebClient.Framework;
using Connectivity.Services.Item;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// This class encapsulates a single Item object type 
    /// (WhereUsed, Relationship)
    /// </summary>
    [Serializable()]
    public class WebItemObjectType : IWebExplorerObjectType, IWebPropertyProvider
    {
        // private members
        ItemGateway m_itemGateway = null;
        /// <summary>
        /// The one-argument constructor keeps WhereUsed. LoadPropertyList only behaves differently
        /// for Leveragability.
        /// </summary>
        TreeType m_itemTreeType = TreeType.WhereUsed;    // WhereUsed item tree is default

        // public
        public WebItemObjectType(Connection vdfConn)
        {
            m_itemGateway = new ItemGateway(vdfConn);
        }

        public WebItemObjectType(Connection vdfConn, TreeType itemTreeType)
        {
            m_itemGateway = new ItemGateway(vdfConn);
            m_itemTreeType = itemTreeType;
        }

        #region IWebPropertyProvider Members

        public void GetExplorerObjectProperties(IEnumerable explorerObjects, IEnumerable properties, System.Collections.Hashtable results)
        {
        }

        /// <summary>
        /// GetExplorerObjectProperties casts every explorer object to this type.
        /// </summary>
        public override Type Type
        {
            get { return typeof(ItemRevision); }
        }

        public string Name
        {
            get { return "Item"; }
        }

        public TreeType ItemTreeType
        {
            get { return m_itemTreeType; }
        }

        // Load the property list from the gateway
        public Dictionary<long, WebPropertyDefinition> LoadPropertyList()
        {
            // Leveragability trees show BOM property definitions. Every other tree type shows the
            // item property definitions.
            if ( m_itemTreeType == TreeType.Leveragability ) 
                return m_itemGateway.GetAllItemBomPropertyDefinitions();
            else
                return m_itemGateway.GetAllItemPropertyDefinitions();
        }

        // Get the property list
        public Dictionary<long, WebPropertyDefinition> PropertyList
        {
            // Nothing is cached, so each read asks the gateway again.
            get { return LoadPropertyList(); }
        }

        public List<WebPropertyItem> GetPropertyItems(List<long> itemIterationIDs, List<long> propertyDefIDs)
        {
            // This changes the caller's list. List.Remove drops only the first matching id.
            propertyDefIDs.Remove(ItemGateway.ItemThumbnail);
            return m_itemGateway.GetPropertyItems(itemIterationIDs, propertyDefIDs);
        }
        /// <summary>
        /// Get properties of BOM according to list of item id and property definition id.
        /// </summary>
        /// <param name="itemIterationIDs"></param>
        /// <param name="propertyDefIDs"></param>
        /// <returns></returns>
        public Dictionary<long, List<WebPropertyItem>>  GetRefDesPropertyItems(List<long> itemIterationIDs, List<long> propertyDefIDs)
        {
            // The list is copied first, so the caller's list keeps the thumbnail id. The
            // GetPropertyItems and GetPropertyItemsDictionary overloads do not copy.
            propertyDefIDs = new List<long>(propertyDefIDs);
            propertyDefIDs.Remove(ItemGateway.ItemThumbnail);
            return  m_itemGateway.GetRefDesPropertyItems(itemIterationIDs, propertyDefIDs);
        }

        public Dictionary<long, List<WebPropertyItem>> GetPropertyItemsDictionary(List<long> itemIterationIDs, List<long> propertyDefIDs)
        {
            // As in GetPropertyItems, the caller's list loses its first thumbnail id.
            propertyDefIDs.Remove(ItemGateway.ItemThumbnail);
            return m_itemGateway.GetPropertyItemsDictionary(itemIterationIDs, propertyDefIDs);
        }

        public BOMLinkAndRevisions GetAllBomLinkAndRevisions(long iterationId, BOMLinkAndRevisions.BOMViewEditOptions bomViewEditOptions)
        {
            // Two gateway calls are made: the iteration id is resolved to a revision, and then
            // that revision's links are loaded.
            ItemRevision itemRevision = m_itemGateway.GetItemRevisionByItemIterationId(iterationId);
            return m_itemGateway.GetAllLinkAndRevisions(itemRevision, bomViewEditOptions);
        }

        public ItemRevision GetItemRevisionByItemIterationId(long iterationId)
        {
            return m_itemGateway.GetItemRevisionByItemIterationId(iterationId);
        }

        public List<ItemFileLink> GetItemFileLinks(long iterationId)
        {
            return m_itemGateway.GetItemFileLinks(iterationId);
        }

        public System.Drawing.Image GetPropertyDisplayImage(IWebExplorerObject explorerObject, WebPropertyDefinition propDef, string text)
        {
            return null;
        }

        public System.Drawing.Image GetPropertyHeaderImage(WebPropertyDefinition propDef)
        {
            return null;
        }

         /// <summary>
        /// Retrieves a list of Properties for an array of explorer objects
        /// based on a list of PropertyDefIds
        /// </summary>
        /// <param name="explorerObjects"></param>
        /// <param name="properties"></param>
        /// <returns> List of WebPropertyItem(s)</returns>
        public List<WebPropertyItem> GetExplorerObjectProperties(ArrayList explorerObjects, List<WebPropertyDefinition> properties)
        {
            List<long> explorerObjectIds = new List<long>();    // input to gateway
            List<long> dbIDsToFetch = new List<long>();         // input to gateway
            List<long> internalIDsToFetch = new List<long>(); // input to gateway
            List<WebPropertyItem> explorerObjectWebPropertyItems = null;
            // get IterationIDs of input explorer objects
            for (int i = 0; i < explorerObjects.Count; i++)
            {
                // Each object must be an ItemRevision. Otherwise the as-cast yields null and
                // reading IterationID throws NullReferenceException.
                explorerObjectIds.Add((explorerObjects[i] as ItemRevision).IterationID);
            }
            // get propertydefinition ids of input properties
            for (int i = 0; i < properties.Count; i++)
            {
                WebPropertyDefinition webProperty = properties[i];
                // Non-internal definitions are sent to the gateway. Among internal ones, only the
                // effectivity id is kept for the later effectivity lookup. Other internal values
                // are filled from ItemRevision fields in the loop below.
                if (webProperty.Internal == false)
                {
                    dbIDsToFetch.Add(properties[i].Id);
                }
                else
                {
                    // handles Item Effectivity Name
                    if (webProperty.Id == ItemGateway.ItemEffectivity)
                    {
                        internalIDsToFetch.Add(properties[i].Id);
                    }
                }
            }

            // properties being used are part of category information.
            if (dbIDsToFetch.Contains(ItemGateway.CategoryGlyph) && !dbIDsToFetch.Contains(ItemGateway.CategoryName))
            {
                // If the glyph is requested without the name, the name is fetched too. The
                // returned list then holds name items that the caller did not ask for.
                dbIDsToFetch.Add(ItemGateway.CategoryName);
            }

            // The same pairing applies to the versioned glyph and name.
            if (dbIDsToFetch.Contains(ItemGateway.CategoryGlyphVer) && !dbIDsToFetch.Contains(ItemGateway.CategoryNameVer))
            {
                dbIDsToFetch.Add(ItemGateway.CategoryNameVer);
            }

            // batch call
            explorerObjectWebPropertyItems = this.GetPropertyItems(explorerObjectIds, dbIDsToFetch);

            // original dates of items whose Value has been replaced by a formatted string
            Dictionary<WebPropertyItem, DateTime> formattedDates = new Dictionary<WebPropertyItem, DateTime>();

            // handle internal properties
            foreach (ItemRevision itemRev in explorerObjects)
            {
                foreach (WebPropertyDefinition webProp in properties)
                {
                    if (webProp.Internal == true)
                    {
                        // Internal definitions whose names are not listed here add nothing in this
                        // switch.
                        switch (webProp.Name)
                        {
                            case "Number":
                                explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRev.IterationID, webProp.Id, itemRev.ItemNumber));
                                break;
                            case "Title(Item,CO)":
                                explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRev.IterationID, webProp.Id, itemRev.Title));
                                break;
                            case "Description(Item,CO)":
                                explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRev.IterationID, webProp.Id, itemRev.Description));
                                break;
                            case "Units":           // Unit/UOM
                                explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRev.IterationID, webProp.Id, itemRev.Unit));
                                break;
                            case "Revision":
                                explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRev.IterationID, webProp.Id, itemRev.Revision));
                                break;
                            case "ItemEffectivityStart":
                                // Dates are added as DateTime values. The date-formatting step
                                // below, run in the same pass, then turns them into strings.
                                DateTime start = itemRev.EffectStartDate;
                                explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRev.IterationID, webProp.Id, start));
                                break;

                            case "ItemEffectivityEnd":
                                DateTime end = itemRev.EffectEndDate;
                                explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRev.IterationID, webProp.Id, end));
                                break;
                        }
                    }

                    // GET ITEM PROPERTY FORMATTING PER CULTURE INFO
                    //check for date format and update accordingly..
                    if (webProp.DataType == Connectivity.Request.Foundation.Currency.PropertyDefinition.EDataType.DateTime)
                    {
                        // A definition with a DependencyId reads its date from the item of that
                        // other definition. For example, definition 7 with DependencyId 3 reads
                        // the value stored under 3 and adds a new item under 7.
                        long propId = webProp.Id;
                        if (webProp.DependencyId != 0)
                        {
                            propId = webProp.DependencyId;
                        }
                        // Finds the first item with this iteration and definition id; after an
                        // earlier pass has already turned Value into a formatted string, the
                        // original date kept for that item is used instead.
                        WebPropertyItem webPropItem = explorerObjectWebPropertyItems.Find(delegate(WebPropertyItem pi) { return pi.ObjectId == itemRev.IterationID && pi.PropertyDefinitionId == propId; });
                        
                        if (webPropItem != null)
                        {
                            DateTime dt;
                            // Convert.ToDateTime returns DateTime.MinValue for null, so a missing
                            // date falls into the else branch and its Value is set to null.
                            if (!formattedDates.TryGetValue(webPropItem, out dt))
                                dt = Convert.ToDateTime(webPropItem.Value);
                            if (dt != DateTime.MinValue)
                            {
                                // The culture is read from the current HTTP request, so this
                                // method needs HttpContext.Current to be set.
                                string strLanguage = System.Web.HttpContext.Current.Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"];

                                System.Globalization.CultureInfo ci = LocaleUtil.GetCultureInfo(strLanguage);
                                if (webProp.DependencyId != 0)
                                {
                                    // The dependent definition gets its own formatted copy, and
                                    // the source item keeps its original value.
                                    explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRev.IterationID, webProp.Id, dt.ToString(webProp.FormatString, ci.DateTimeFormat)));
                                }
                                else
                                {
                                    // The date is saved before Value is replaced with a string, so
                                    // a later match on this item can still format from the real
                                    // date.
                                    formattedDates[webPropItem] = dt;
                                    webPropItem.Value = dt.ToString(webProp.FormatString, ci.DateTimeFormat);
                                }
                            }
                            else
                            {
                                webPropItem.Value = null;
                            }
                        }
                    }
                }
            }

            // The effectivity call is only made when the effectivity property was requested.
            if (internalIDsToFetch.Count > 0)
            {
                // get the item effectivity list
                List<long> iterationIdList = new List<long>();
                foreach (ItemRevision itemRevision in explorerObjects)
                {
                    iterationIdList.Add(itemRevision.IterationID);
                }

                // duplicates should be ok, return is dictionary
                List<ItemsAndEffectivity> itemsAndEffectivity = this.m_itemGateway.GetItemEffectivityListByItemIds(iterationIdList.ToArray());

                // convert this list into a dictionary
                Dictionary<long, ItemsAndEffectivity> dict = new Dictionary<long, ItemsAndEffectivity>();
                foreach (ItemsAndEffectivity ae in itemsAndEffectivity)
                {
                    // If the gateway returns two entries with the same iteration id, the later one
                    // wins.
                    dict[ae.ItemIterationID] = ae;
                }

                foreach (ItemRevision itemRevision in explorerObjects)
                {
                    foreach (long propertyId in internalIDsToFetch)
                    {
                        if (propertyId == ItemGateway.ItemEffectivity)
                        {
                            // Revisions that have no effectivity entry get no effectivity item at
                            // all, not even an empty one.
                            if (dict.ContainsKey(itemRevision.IterationID))
                            {
                                explorerObjectWebPropertyItems.Add(new WebPropertyItem(itemRevision.IterationID, ItemGateway.ItemEffectivity, m_itemGateway.GetEffectivityName(dict[itemRevision.IterationID].Effectivity)));
                            }
                        }
                    }
                }
            }

            // teardown
            dbIDsToFetch.Clear();
            // Only the local list is cleared. The returned list is a separate object and is not
            // affected.
            dbIDsToFetch = null;

            // The order is gateway items first, then internal and formatted date items for each
            // revision, then effectivity names.
            return explorerObjectWebPropertyItems;
        }

        #endregion
    }
}
