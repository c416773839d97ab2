using System;
using System.Collections.Generic;
using Connectivity.WebClient.Framework;

using static Connectivity.Services.Item.BOMLinkAndRevisions;


namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for WebItemPersistentObject
    /// </summary>
    public class WebItemPersistentObject : IPersistentObject
    {
        /// <summary>
        /// The default options are only ShowChildren; the setter always adds ShowBOM.
        /// </summary>
        private string m_serviceName = string.Empty;
        // pass appropriate edit options for item BOM view when need to display any special information
        //about Item BOM tree, for example not ItemNumbers but RECENT ECO numbers for each BOM node
        private BOMViewEditOptions m_bomViewEditOptions = BOMViewEditOptions.ShowChildren;

        public WebItemPersistentObject() { }
        public WebItemPersistentObject(string serviceName)
        {
            m_serviceName = serviceName;
        }

        #region IPersistentObject Members

        public string ServiceName
        {
            get
            {
                return m_serviceName;
            }
            set
            {
                m_serviceName = value;
            }
        }

        public BOMViewEditOptions BOMViewEditOptions
        {
            get { return m_bomViewEditOptions; }
            set
            {
                //flag BOM to be displayed
                m_bomViewEditOptions = value;
                //currently view options are ignored for item's BOM because we always need to diaply it as tree
                m_bomViewEditOptions = m_bomViewEditOptions | Connectivity.Services.Item.BOMLinkAndRevisions.BOMViewEditOptions.ShowBOM;
            }
        }

        /// <summary>
        /// Loads the properties from database based on the current service name.
        /// </summary>
        /// <returns></returns>
        public List<long> LoadProperties()
        {
            return LoadProperties(m_serviceName);
        }

        public List<long> LoadProperties(string serviceName)
        {
            List<long> propDefs = new List<long>();

            PSSecurityContext security = new PSSecurityContext();
            security.LoadLogonInfo();
            ConfigMgr cm = new ConfigMgr(security.Server, security.Vault);

            //while each user session has its own security context, used to acquire properties one by one,
            //we need to push default properties only onces per application session
            propDefs = cm.GetConfigNodeLongListByNodeName(serviceName, ConfigType.ColumnProperty);

            // Same order as the file columns: stored columns, stored defaults, then the built-in
            // list, with each result written back.
            if (propDefs == null || propDefs.Count == 0)
            {
                propDefs = cm.GetConfigNodeLongListByNodeName(serviceName, ConfigType.DefaultProperty);

                if (propDefs == null || propDefs.Count == 0)
                {
                    switch (serviceName)
                    {
                        case "ItemList":
                            propDefs = LoadItemDefaultPropertyDefList();
                            break;

                        case "ItemBOM":
                            propDefs = LoadItemBomDefaultPropertyDefList();
                            break;

                        case "ItemWhereUsed":
                            propDefs = LoadItemWhereUsedDefaultPropertyDefList();
                            break;

                        default:
                            propDefs = new List<long>();
                            break;
                    }

                    //overwrite default properties, as they may be not stored in BD yet
                    cm.Write(serviceName, ConfigType.DefaultProperty, propDefs);
                }

                //overwrite column properties, as they may be not stored in BD yet
                cm.Write(serviceName, ConfigType.ColumnProperty, propDefs);
            }

            //ItemNumber row must be placed at index 0 for columns to be corectrly displayed in all file views
            bool needPropsOverwrite = false;

            // ItemNumber is forced to index 0 when missing; it is moved to the front only for
            // ItemWhereUsed and ItemBOM.
            if (!propDefs.Contains(ItemGateway.ItemNumber)) //ItemNumber is not included in default property
            {
                propDefs.Insert(0, ItemGateway.ItemNumber);
                needPropsOverwrite = true;
            }
            else
            {//ItemNumber is included in default property
                if (serviceName == "ItemWhereUsed" || serviceName == "ItemBOM")
                {
                    //for ItemWhereUsed or ItemBOM serice is is required to be alwasy ItemNumber at 0 position
                    int indexOfItemNumber = propDefs.IndexOf(ItemGateway.ItemNumber);
                    if (indexOfItemNumber > 0)
                    {
                        propDefs.RemoveAt(indexOfItemNumber);
                        propDefs.Insert(0, ItemGateway.ItemNumber);
                        needPropsOverwrite = true;
                    }
                }
            }

            if (needPropsOverwrite)
            {
                // The saved list is taken before the BOM columns below are added, so those extra
                // columns are never stored.
                cm.OverWrite(serviceName, ConfigType.ColumnProperty, propDefs);
            }
            
            // For product trees it is required to ADD some additional columns;
            // which cannot be added by admin as default bu it is required to 
            // be added as defaults when edit options require it
            if (serviceName == "ItemBOM" 
                && (m_bomViewEditOptions & BOMViewEditOptions.CollapseBOMToRootPartOnlyIfItHasNoChildren) == BOMViewEditOptions.CollapseBOMToRootPartOnlyIfItHasNoChildren)
            {
                // Remove some properties if they present in the list
                // it is requireful, if they declared by admin in their defaults;
                // otherwise addition of tree columns may cause 
                // an exception (duplicated column Id in TreeList)
                if(propDefs.Contains(ItemGateway.ITEM_TAG_PROPERTY))
                    propDefs.Remove(ItemGateway.ITEM_TAG_PROPERTY);
                // List.Remove takes out only the first match, so an id stored twice keeps one copy
                // and gives a duplicate after the insert.
                if(propDefs.Contains(-199991L))
                    propDefs.Remove(-199991L);
                if(propDefs.Contains(ItemGateway.ITEM_LOCATION_PROPERTY))
                    propDefs.Remove(ItemGateway.ITEM_LOCATION_PROPERTY);
                if(propDefs.Contains(ItemGateway.ITEM_INSTALLATION_PROPERTY))
                    propDefs.Remove(ItemGateway.ITEM_INSTALLATION_PROPERTY);
                //then add the columns at begining,
                //skipping number as it is forced to be created ONLY as zero element
                propDefs.InsertRange(1, new long[]{ -199991L,
                                                    ItemGateway.ITEM_TAG_PROPERTY, 
                                                    ItemGateway.ITEM_LOCATION_PROPERTY,
                                                    ItemGateway.ITEM_INSTALLATION_PROPERTY
                });
            }

            return propDefs;
        }
        #endregion
        #region private section
        private static List<long> LoadItemDefaultPropertyDefList()
        {
            return new List<long>() { 
                ItemGateway.ControlledByChangeOrder, 
                ItemGateway.ItemNumber,    
                ItemGateway.RevNumber, 
                ItemGateway.Title,
                ItemGateway.State,
                ItemGateway.Description };
        }

        private static List<long> LoadItemBomDefaultPropertyDefList()
        {
            return new List<long>() { 
                ItemGateway.ItemNumber,   
                -199991L, 
                -199998L,
                ItemGateway.Title, 
                ItemGateway.RevNumber, 
                ItemGateway.State 
                };
        }

        private static List<long> LoadItemWhereUsedDefaultPropertyDefList()
        {
            return new List<long>() { 
                ItemGateway.ItemNumber,   
                ItemGateway.Title, 
                ItemGateway.RevNumber, 
                ItemGateway.State,
                ItemGateway.CategoryName };
        }
        #endregion
    }
}
