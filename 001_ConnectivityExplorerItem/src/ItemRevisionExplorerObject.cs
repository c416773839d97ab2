/*
 * Wraps an ItemRevision service object so the explorer can show it, build shell links and
 * shortcuts to it, and batch-plot its files. User-defined property values are loaded lazily:
 * reading UDPs while the cache is null calls RefreshUDPs. That fetches the values of every
 * user-defined definition for this revision's IterationID and builds an ItemProperties collection
 * from them. RefreshUdpsForMultipleRevisions fills the same cache for many wrappers with one
 * service call. The thumbnail is fetched and decoded on first read, then cached together with its
 * raw bytes. Equality and hashing defer to the wrapped ItemRevision.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Foundation;
using Connectivity.Application.VaultBase;
using Connectivity.Common.BatchPlot;
using Connectivity.Services.Document;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Common.Request.ObjectResolver;
using Connectivity.Common;


namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Explorer extension object for ItemRevision.
    /// </summary>
    public class ItemRevisionExplorerObject : IExplorerObject, IUrlGenerator, IPlotable, 
        IExplorerShortcut, ICommandExtensionSelectionIdProvider
    {
        /// <summary>
        /// The underlying service object.
        /// </summary>
        private ItemRevision m_itemRevision;

        /// <summary>
        /// Holds the UDP's associated with this ItemRevisionExplorerobject
        /// </summary>
        private ItemProperties m_UDPList;


        /// <summary>
        /// Rebuilds the property cache from the service, and the UDPs getter calls it when the
        /// cache is null.
        /// </summary>
        public void RefreshUDPs()
        {
            // Goes through the setter, not the getter, so this does not recurse back into
            // RefreshUDPs.
            UDPs = null;

            // Make sure we have all the UDP definitions we invited to display.
            List<PropertyDefinition> propDefs = PropertyProvider.GetUserDefinedPropertyDefinitionList();
            List<long> propDefIDs = new List<long>(propDefs.Count);
            List<long> objectList = new List<long>(1);

            // Property values are keyed by IterationID, so one revision means one object id.
            objectList.Add(ItemRevision.IterationID);

            for (int n = 0; n < propDefs.Count; n++)
            {
                PropertyDefinition pd = propDefs[n];

                propDefIDs.Add(pd.Id);
            }

            List<PropertyItem> results = new List<PropertyItem>();

            // The service call is made only when at least one definition id exists. Otherwise
            // results stays empty and the collection holds no values.
            if (   (objectList != null && objectList.Count != 0)
                && (propDefIDs != null && propDefIDs.Count != 0))
            {
                results = ItemServices.Instance.GetPropertyItems(objectList, propDefIDs);
            }

            _ItemProperties _itemProps = new _ItemProperties(ItemRevision.IterationID);

            // Assigned to the field directly so that the getter is not reentered. Values are then
            // added to the holder it wraps.
            m_UDPList = new ItemProperties(_itemProps, propDefs);

            for (int i = 0; i < results.Count; i++)
            {
                PropertyItem propItem = results[i];

                for (int j = 0; j < propDefs.Count; j++)
                {
                    PropertyDefinition propDef = propDefs[j];

                    // Each result is paired with its definition by id, and the first match wins.
                    // For example, with definitions 5, 7 and 9 and results for 5 and 9, two
                    // ItemProperty entries are added. A result whose id matches no definition is
                    // dropped.
                    if (propItem.PropertyDefinitionID == propDef.Id)
                    {
                        ItemProperty itemProp = new ItemProperty(_itemProps, propDef, propItem);
                        _itemProps.Add(propDef, itemProp);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Batch form of RefreshUDPs: one GetPropertyItems call covers every wrapper in the list,
        /// instead of one call per wrapper.
        /// </summary>
        public static void RefreshUdpsForMultipleRevisions(List<ItemRevisionExplorerObject> itemRevExps)
        {
            foreach (ItemRevisionExplorerObject item in itemRevExps)
            {
                // Clears every cache first, so stale values never survive even if the service call
                // is skipped.
                item.UDPs = null;
            }
            // Make sure we have all the UDP definitions we invited to display.
            ItemObjectType itemType
                = (ItemObjectType)ExplorerApp.Application.ExplorerTypeManager[typeof(ItemRevisionExplorerObject)];
            List<PropertyDefinition> propDefs = itemType.GetUserDefinedPropertyDefinitionList();
            List<long> objectList = new List<long>(1);

            foreach (ItemRevisionExplorerObject item in itemRevExps)
            { 
                // One IterationID per wrapper, in list order.
                objectList.Add(item.ItemRevision.IterationID); 
            }
            
            List<long> propDefIDs = new List<long>(propDefs.Count);
            // The id-to-definition map replaces the nested search used in RefreshUDPs, so matching
            // a result is a single lookup.
            Dictionary<long, PropertyDefinition> propDefDict = new Dictionary<long, PropertyDefinition>();
            for (int n = 0; n < propDefs.Count; n++)
            {
                PropertyDefinition pd = propDefs[n];

                propDefIDs.Add(pd.Id);
                propDefDict[pd.Id] = pd;
            }
 
            List<PropertyItem> results = new List<PropertyItem>();
            // Skipped when the list or the definitions are empty, which leaves results empty.
            if ((objectList != null && objectList.Count > 0) && (propDefIDs != null && propDefIDs.Count > 0))
            {
                results = ItemServices.Instance.GetPropertyItems(objectList, propDefIDs);
            }

            Dictionary<long, ItemRevisionExplorerObject> revIdToExpObjects = new Dictionary<long, ItemRevisionExplorerObject>();
            Dictionary<long, _ItemProperties> revIdsToItemProperties = new Dictionary<long, _ItemProperties>();
            foreach (ItemRevisionExplorerObject itemRevExp in itemRevExps)
            {
                _ItemProperties _itemProps = new _ItemProperties(itemRevExp.ItemRevision.IterationID);
                // Every wrapper gets a collection even if no values come back, so a later UDPs
                // read does not fall back to a per-object refresh.
                itemRevExp.UDPs = new ItemProperties(_itemProps, propDefs);
                // If two wrappers share an IterationID, the later one takes the dictionary
                // entries. The earlier one keeps an empty collection.
                revIdToExpObjects[itemRevExp.ItemRevision.IterationID] = itemRevExp;
                revIdsToItemProperties[itemRevExp.ItemRevision.IterationID] = _itemProps;
            }

            for (int i = 0; i < results.Count; i++)
            {
                PropertyItem propItem = results[i];

                    // A result is routed by its ObjectID to the matching revision's holder. It is
                    // skipped if its definition or object was not requested.
                    if (propDefDict.ContainsKey(propItem.PropertyDefinitionID) &&
                        revIdToExpObjects.ContainsKey(propItem.ObjectID) && revIdsToItemProperties.ContainsKey(propItem.ObjectID))
                    {
                        PropertyDefinition propDef = propDefDict[propItem.PropertyDefinitionID];
                        ItemRevisionExplorerObject itemRevExp = revIdToExpObjects[propItem.ObjectID];
                        _ItemProperties _itemProps = revIdsToItemProperties[propItem.ObjectID];
                        ItemProperty itemProp = new ItemProperty(_itemProps, propDef, propItem);
                        _itemProps.Add(propDef, itemProp);
                    }
                }
            }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="itemRevision">The underlying service object.</param>
        public ItemRevisionExplorerObject( ItemRevision itemRevision)
        {
            m_itemRevision = itemRevision;
        }

        /// <summary>
        /// Returns the underlying ItemRevision service object.
        /// </summary>
        public ItemRevision ItemRevision
        {
            get { return m_itemRevision; }
            set { m_itemRevision = value; }
        }

        public void RefreshState()
        {
        }

        /// <summary>
        /// Returns the image for this object.
        /// </summary>
        public ImageInfo GetImage()
        {
            return VaultImages.GetImageInfo(VaultImages.ImageIds16.Item);
        }

        /// <summary>
        /// Returns the name for this object.
        /// </summary>
        public string Name
        {
            // The item number serves as the display name, as it does in ToString.
            get { return ItemRevision.ItemNumber;}
        }

        /// <summary>
        /// Returns the ItemRevision service object that is wrapped.
        /// </summary>
        public object ContainedObject
        {
            get
            {
                return m_itemRevision;
            }
        }

        /// <summary>
        /// Returns the properties associated with this Item.
        /// </summary>
        public ItemProperties UDPs
        {
            get { 
                // A null cache, whether never loaded or cleared through the setter, triggers a
                // reload on this read.
                if (m_UDPList == null)
                {
                    RefreshUDPs();
                }
                return m_UDPList;
            }

            set
            {
                m_UDPList = value;
            }
        }

        /// <summary>
        /// Starts true and changes only through the setter.
        /// </summary>
        private bool m_compliant = true;
        public bool Compliant
        {
            get
            {
                return m_compliant;
            }
            set
            {
                m_compliant = value;
            }
        }

        private bool ThumbnailCallback()
        {
            return false;
        }

        public System.Drawing.Image Thumbnail
        {
            get
            {
                // A cached image is returned without a service call.
                if (m_thumbnail != null)
                {
                    return m_thumbnail;
                }
                try
                {
                    // Found by system name. If there is no such definition, null is returned and
                    // nothing is cached, so the next read repeats the lookup.
                    PropertyDefinition thumbnailPropertyDef = GetThumbnailPropertyDef();

                    if(thumbnailPropertyDef == null)
                    {
                        return null;
                    }

                    List<long> objectList = new List<long>(1); 
                    objectList.Add(ItemRevision.IterationID);

                    List<Int64> propDefIDs = new List<Int64>(1);
                    propDefIDs.Add(thumbnailPropertyDef.Id);

                    List<PropertyItem> results = ItemServices.Instance.GetPropertyItems(objectList, propDefIDs);

                    // A revision with no stored value yields null, and that read is not cached
                    // either.
                    if(results == null || results.Count == 0)
                    {
                        return null;
                    }

                    PropertyItem item = results[0];
                    // The raw bytes are kept so that ThumbnailByteArray can return them. A value
                    // that is not a byte array gives null here.
                    m_thumbnailByteArray = item.Value as byte[];
                                      
                    m_thumbnail = ImageThumbnailUtil.ClipBoardFormatToImage(m_thumbnailByteArray, (short)96); 

                    return m_thumbnail;
                }
                catch (Exception exp) {
                    // Any failure is written to the console and the getter returns null. The image
                    // field stays unset, so a later read tries again.
                    System.Console.WriteLine("{0}",exp.ToString());
               }

                return null;
            }
            set
            {
                // Replaces only the cached image; the stored byte array is left as it was.
                m_thumbnail = value;
            }
        }
        private Image m_thumbnail;
        private byte[] m_thumbnailByteArray;
        /// <summary>
        /// Only stored and returned by IsThumbnailDirty; nothing in this class sets it.
        /// </summary>
        private bool m_bDirtyThumbnail;
        public byte[] ThumbnailByteArray
        {
            get
            {
                if (m_thumbnailByteArray == null)
                {
                    // The bytes are filled as a side effect of reading Thumbnail, which also
                    // caches the decoded image.
                    m_thumbnail = Thumbnail;
                }
                return m_thumbnailByteArray;
            }
        }
        public bool IsThumbnailDirty
        {
            get
            {
                return m_bDirtyThumbnail;
            }
            set
            {
                m_bDirtyThumbnail = value;
            }
        }
        private bool m_forceRefresh;
        public bool ForceRefresh
        {
            get
            {
                return m_forceRefresh;
            }
            set
            {
                if (m_forceRefresh != value)
                {
                    m_forceRefresh = value;
                }
            }
        }

        internal ItemObjectType PropertyProvider
        {
            get
            {
                // Reads the registered type object on every access. The cast throws if the entry
                // for this type is not an ItemObjectType.
                return (ItemObjectType)ExplorerApp.Application.ExplorerTypeManager[typeof(ItemRevisionExplorerObject)];
            }
        }

        public PropertyDefinition GetThumbnailPropertyDef()
        {
            PropertyDefinitionDictionary propDefDict = PropertyProvider.PropertyList;

            foreach (PropertyDefinition propDef in propDefDict.Values)
            {
                // Case-sensitive comparison on SystemName; the first matching definition is
                // returned.
                if(propDef.SystemName.Equals("Thumbnail"))
                {
                    return propDef;
                }
            }

            return null;
        }

        /// <summary>
        ///  Generates the url for this object to be used by Windows shell links.
        /// </summary>
        public Uri GenerateUrl(object tagData)
        {
            // The item number is URL-encoded so that characters such as spaces or ampersands do
            // not break the query string.
            string itemName = System.Web.HttpUtility.UrlEncode(Name);
            string vaultName = VaultExplorerAppBase.Instance.VaultManager.Connection.VaultName;
            string vaultEntityName = VaultExplorerAppBase.Instance.VaultManager.Connection.Host;
            string paramString = "&ObjectType=ItemRevision&Command=Select";
            // Combines the encoded name, the vault name, the connection host and the fixed
            // parameters into the link text.
            string url = FoundationRequestWrapper.GenerateUrl(itemName, vaultName, vaultEntityName, paramString);

           return new Uri(url.ToString());
        }


        /// <summary>
        /// Identifies the ability to generate a url.
        /// </summary>
        /// <param name="tagData">Not used.</param>        
        public bool IsUrlAvailable(object tagData)
        {
            // Links can be generated for every item revision, whatever tagData holds.
            return true;
        }

        #region implemented BatchPlot interfaces
        /// <summary>
        /// Collects this revision's plottable file versions plus those of each child link in its
        /// engineering BOM as of now.
        /// </summary>
        private List<FileVersion> GetReleatedFileVersions(bool latest)
        {
            List<FileVersion> fileVers = new List<FileVersion>();
            List<FileVersion> fileVersTemp = null;

            fileVers = GetFileVersions();

            DateTime date = System.DateTime.Now;
            // The current time selects the BOM as it stands at the moment of the call.
            BOMLinkAndRevisions BOM = ItemServices.Instance.GetAllBOMLinksAndRevisionsByDate(ItemRevision.IterationID, date, BOMLinkAndRevisions.BOMType.Engineering, BOMLinkAndRevisions.BOMViewEditOptions.View);

            List<ItemIterationDependency> childList = new List<ItemIterationDependency>();
            // GetAllChildLinks fills childList for this revision's IterationID.
            BOM.GetAllChildLinks(ItemRevision.IterationID, childList);

            foreach (ItemIterationDependency child in childList)
            {
                long queryId = child.ChildItemIterationID;
                // Each child is wrapped so that GetFileVersions can be reused. A file shared by
                // several children is added once per child.
                ItemRevision itemRevision = ItemServices.Instance.GetItemRevisionByItemIterationId(queryId);
                ItemRevisionExplorerObject itemRevExpObj = new ItemRevisionExplorerObject(itemRevision);
                fileVersTemp = itemRevExpObj.GetFileVersions();
                fileVers.AddRange(fileVersTemp);
            }

            return fileVers;
        }

        private List<FileVersion> GetFileVersions()
        {
            // Primary and attachment associations are combined, and files that PrinterUtil reports
            // as 3D are dropped.
            List<FileAssociation> fileAssocVers = ItemRevision.GetFileAssociations(FileAssociation.AssociationType.Primary);
            List<FileAssociation> fileAssocAtts = ItemRevision.GetFileAssociations(FileAssociation.AssociationType.Attachment);

            List<FileAssociation> fileAssocs = new List<FileAssociation>();
            fileAssocs.AddRange(fileAssocVers);
            fileAssocs.AddRange(fileAssocAtts);

            List<long> fileVerIds = new List<long>();
            foreach (FileAssociation assoc in fileAssocs)
            {
                if (!PrinterUtil.Is3DFile(assoc.FileName))
                {
                    fileVerIds.Add(assoc.FileIterationID);
                }
            }

            List<FileVersion> fileVersions = new List<FileVersion>();
            // With no ids left, the service call is skipped and an empty list is returned.
            if (fileVerIds.Count != 0)
            {
                fileVersions = DocServices.Instance.GetFileVersionsByIDs(fileVerIds.ToArray());
            }
            return fileVersions;
        }


        #endregion 
        /// <summary>
        /// Converts a list of ItemRevisionExplorerObject to a list of ItemRevisions.
        /// </summary>
        /// <param name="explorerObjects">List of ItemRevisionExplorerObjects.</param>
        /// <returns>The list of ItemRevision service objects.</returns>
        public static List<ItemRevision> ToService(List<ItemRevisionExplorerObject> explorerObjects)
        {
            // Keeps the input order and sizes the list to match.
            List<ItemRevision>serviceObjects = new List<ItemRevision>(explorerObjects.Count);

            foreach (ItemRevisionExplorerObject explorerObject in explorerObjects)
            {
                serviceObjects.Add( explorerObject.ItemRevision);
            }

            return serviceObjects;
        }

        /// <summary>
        /// Converts a list of services objects to a list of explorer objects.
        /// </summary>
        /// <param name="serviceObjects">The service objects..</param>
        ///<returns>List of ItemRevisionExplorerObjects.</returns>
        public static List<ItemRevisionExplorerObject> ToExplorer(List<ItemRevision> serviceObjects)
        {
            List<ItemRevisionExplorerObject>explorerObjects = new List<ItemRevisionExplorerObject>(serviceObjects.Count);

            foreach (ItemRevision itemRevision in serviceObjects)
            {
                // Each service object gets a new wrapper, so its UDP and thumbnail caches start
                // empty.
                explorerObjects.Add(new ItemRevisionExplorerObject(itemRevision));
            }

            return explorerObjects;
        }

        /// <summary>
        /// Converts a list of services objects to a list of IExplorer objects.
        /// </summary>
        /// <param name="serviceObjects">The service objects..</param>
        ///<returns>List of IExplorerObjects.</returns>
        public static List<IExplorerObject> ToIExplorer(List<ItemRevision> serviceObjects)
        {
            List<IExplorerObject> explorerObjects = new List<IExplorerObject>(serviceObjects.Count);

            foreach (ItemRevision itemRevision in serviceObjects)
            {
                explorerObjects.Add(new ItemRevisionExplorerObject(itemRevision));
            }

            return explorerObjects;
        }



        #region IExplorerShortcut Members

        /// <summary>
        /// Identifies whether or not a shortcut can be created for this type of object.
        /// </summary>
        /// <param name="source">The parent for the shortcut.</param>
        /// <param name="explorerObject">The object to shortcut.</param>
        public bool CanCreateShortcut(IExplorerTreenode source, IExplorerObject explorerObject)
        {
            // The answer depends only on the object's type; source is not checked.
            return (explorerObject is ItemRevisionExplorerObject);
        }

        /// <summary>
        /// This method is called to add a shortcut to a list of shortcuts.
        /// </summary>
        /// <param name="source">The parent for the Shortcut.</param>
        /// <param name="explorerObject">The object to Shortcut.</param>
        /// <returns>A Shortcut object for the given service object.</returns>
        public Connectivity.Explorer.Framework.ShortcutMgr.Shortcut CreateShortcut(
            Connectivity.Explorer.Framework.IExplorerTreenode source,
            Connectivity.Explorer.Framework.IExplorerObject explorerObject)
        {
            // The as cast gives null when explorerObject is a different explorer type.
            return new  Connectivity.Explorer.Framework.ShortcutMgr.Shortcut( new ItemMaster(), explorerObject as ItemRevisionExplorerObject); 
        }

        #endregion

        public override int GetHashCode()
        {
            // The hash comes from the wrapped revision, which keeps it consistent with Equals
            // below.
            return ((object)ItemRevision).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is ItemRevisionExplorerObject)
            {
                // Two wrappers are equal when their ItemRevision objects are equal by
                // ItemRevision's own Equals.
                return ((object)ItemRevision).Equals(((ItemRevisionExplorerObject)obj).ItemRevision);
            }
            else if (obj is ItemRevision)
            {
                // A wrapper also compares equal to a bare ItemRevision that equals the wrapped
                // one.
                return ((object)ItemRevision).Equals(obj);
            }

            return false;
        }

        public override string ToString()
        {
            return ItemRevision.ItemNumber;
        }

        #region BatchPlot implementation
        public List<FileVersion> GetTargetFileVersions(TargetObjectSettings settings)
        {
            // Related settings include BOM children through GetReleatedFileVersions; otherwise
            // only this revision's own files are used.
            if (settings.Related)
            {
                return GetReleatedFileVersions(settings.SourceSettings.Latest);
            }
            else
            {
                return GetFileVersions();
            }
        }

        public string GetRevisions(PlotableObjectSettings settings)
        {
            return ItemRevision.Revision;
        }

        public PlotableObjectIdentity PlotIdentity
        {
            get
            {
                // A new identity is built on every read. The request below runs through the
                // request executor each time to obtain the object URI.
                PlotableObjectIdentity result = new PlotableObjectIdentity();
                result.PlotId = ItemRevision.IterationID;
                result.PlotName = ItemRevision.ItemNumber;
                result.RevisionLabel = ItemRevision.Revision;

                GetObjectUri request = new GetObjectUri(ItemRevision);
                RequestRuntimeManager.Instance.RequestExecutor.Execute(request);
                result.PlotObjectUri = request.Result;

                return result;
            }
        }
        #endregion
    
        public Type FactoryType
        {
            get
            {
                // Names the factory type that the framework pairs with this explorer object.
                return typeof(Connectivity.Explorer.Item.ItemRevisionExplorerObjectFactory);
            }
        }

        public string TypeName
        {
            get
            {
                return "Item";
            }
        }

        public string Label
        {
            get
            {
                return this.Name;
            }
        }

        public long Id
        {
            get
            {
                // Uses EntityIterationId, whereas PlotIdentity and the UDP lookups use
                // IterationID.
                return this.ItemRevision.EntityIterationId;
            }
        }
    }
}
