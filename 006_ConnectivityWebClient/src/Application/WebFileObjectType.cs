/*
 * Supplies the web explorer grid with property definitions and values for Vault files, working
 * through one FileGateway built on the connection passed to the constructor.
 * GetExplorerObjectProperties is the main path: it collects version ids and non-internal property
 * ids, and fetches stored values through GetPropertyItems. It then appends internal values read
 * straight off each FileVersion and reformats date values for the browser's culture. The other
 * members pass straight through to the gateway, or read configuration for the current server and
 * vault.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System;
using Connectivity.Services.Document;
using Connectivity.WebClient.Framework;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using System.Web;
namespace Connectivity.WebClient.Application
{
    [Serializable]
    public class WebFileObjectType : IWebExplorerObjectType, IWebPropertyProvider
    {
        /// <summary>
        /// The connection is shared by the gateway, the vault status check (current UserID) and the
        /// configuration lookup.
        /// </summary>
        private readonly Connection m_vdfConn;
        private readonly FileGateway m_fileGateway;

        public WebFileObjectType(Connection vdfConn)
        {
            this.m_vdfConn = vdfConn;
            // Created once per instance, so every call on this object goes through the same
            // gateway and connection.
            this.m_fileGateway = new FileGateway(this.m_vdfConn);
        }

        public void GetExplorerObjectProperties(IEnumerable explorerObjects, IEnumerable properties, Hashtable results)
        {
        }

        public override Type Type
        {
            get { return typeof(FileVersion); }
        }

        public string Name
        {
            get { return "File"; }
        }

        public Dictionary<long, WebPropertyDefinition> LoadPropertyList()
        {
            return this.m_fileGateway.GetAllFilePropertyDefinitions();
        }

        public Dictionary<long, WebPropertyDefinition> PropertyList
        {
            // Not cached: each read calls LoadPropertyList, which asks the gateway for the
            // definitions again.
            get { return LoadPropertyList(); }
        }

        public List<WebPropertyItem> GetPropertyItems(List<long> fileIterationIDs, List<long> propertyDefIDs)
        {
            // Removes the thumbnail id from the caller's own list, so the caller sees it gone
            // after the call. List.Remove drops only the first match and does nothing if the id is
            // absent.
            propertyDefIDs.Remove(FileGateway.DocThumbnailPropId);
            return m_fileGateway.GetPropertyItems(fileIterationIDs, propertyDefIDs);
        }

        public Dictionary<long, List<WebPropertyItem>> GetPropertyItemsDictionary(List<long> itemIterationIDs, List<long> propertyDefIDs)
        {
            // Same thumbnail removal as GetPropertyItems, also applied to the caller's list.
            propertyDefIDs.Remove(FileGateway.DocThumbnailPropId);
            return m_fileGateway.GetPropertyItemsDictionary(itemIterationIDs, propertyDefIDs);
        }

        public List<List<FileVersion.Dependency>> GetFileDependencyAssociations(long iterationId, FileVersion.DependencyRelationEnum relation)
        {
            return this.m_fileGateway.GetFileDependencyAssociations(iterationId, relation);
        }

        public File GetFileByVersionId(long fileId)
        {
            return this.m_fileGateway.GetFileByVersionId(fileId);
        }

        public Image GetPropertyDisplayImage(IWebExplorerObject explorerObject, WebPropertyDefinition propDef, string text)
        {
            return null;
        }

        public Image GetPropertyHeaderImage(WebPropertyDefinition propDef)
        {
            return null;
        }

        /// <summary>
        /// Returns one flat list of WebPropertyItem keyed by version id and property definition id.
        /// It holds gateway values for non-internal properties plus items built here for internal
        /// ones.
        /// </summary>
        public List<WebPropertyItem> GetExplorerObjectProperties(ArrayList explorerObjects, List<WebPropertyDefinition> properties)
        {
            // Filter
            List<long> fileIterationIDsForValues = new List<long>();
            List<long> propertyDefIDsForValues = new List<long>();

            // A File contributes its FileVersion's id; objects of any other type are ignored here
            // and get no values.
            for (int i = 0; i < explorerObjects.Count; i++)
            {
                if (explorerObjects[i] is File)
                    fileIterationIDsForValues.Add((explorerObjects[i] as File).FileVersion.VersionId);
                else if (explorerObjects[i] is FileVersion)
                    fileIterationIDsForValues.Add((explorerObjects[i] as FileVersion).VersionId);
            }

            for (int i = 0; i < properties.Count; i++)
            {
                WebPropertyDefinition objProperty = properties[i] as WebPropertyDefinition;

                // Internal properties are not fetched from the gateway; their values are filled in
                // per object further down.
                if (objProperty.Internal == false)
                {
                    propertyDefIDsForValues.Add(objProperty.Id);
                }
            }

            // Whenever the category glyph column is asked for, the category name is fetched too,
            // once only, even if no column shows it. The version-level glyph and name pair on the
            // next lines gets the same treatment.
            if (propertyDefIDsForValues.Contains(FileGateway.CategoryGlyph) && !propertyDefIDsForValues.Contains(FileGateway.CategoryName))
                propertyDefIDsForValues.Add(FileGateway.CategoryName);
            if (propertyDefIDsForValues.Contains(FileGateway.CategoryGlyphVer) && !propertyDefIDsForValues.Contains(FileGateway.CategoryNameVer))
                propertyDefIDsForValues.Add(FileGateway.CategoryNameVer);

            // Gateway values come first, so the date step below can find and rewrite them in this
            // list.
            List<WebPropertyItem> objProperties = GetPropertyItems(fileIterationIDsForValues, propertyDefIDsForValues);

            foreach (object explorerObject in explorerObjects)
            {
                // Stays -1 only when the object is neither File nor FileVersion, and then the
                // block below is skipped for it.
                long objectId = -1;
                FileVersion objFileVer = null;

                if (explorerObject is File)
                    objFileVer = (explorerObject as File).FileVersion;
                else if (explorerObject is FileVersion)
                    objFileVer = explorerObject as FileVersion;

                if (objFileVer != null)
                    objectId = objFileVer.VersionId;

                // THEN LOOP THROUGH THE PROPERTY COLUMNS AND ADD INTERNAL PROPERTIES AND SPECIAL THUMBNAIL
                if (objFileVer != null)
                {
                    foreach (WebPropertyDefinition objProperty in properties)
                    {
                        // FILE PROPERTIES
                        if (objProperty.Internal)
                        {
                            string internalPropertyName = objProperty.Name;

                            // Internal names not matched here get no item from this switch.
                            switch (internalPropertyName)
                            {
                                case "ClientFileName":
                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, objFileVer.Name));
                                    break;

                                case "VersionNumber":
                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, objFileVer.VersionNumber));
                                    break;

                                case "CreateUserName":
                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, objFileVer.CreateUserName));
                                    break;

                                case "Comment":
                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, objFileVer.Comment));
                                    break;

                                case "FileReplicated":
                                    // True when the version is not on the local site.
                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, objFileVer.OnSite == false));
                                    break;

                                case "File!VaultStatus":
                                    //	M = checked out to me
                                    //	L = checked out to other, locked
                                    //	O = checked out to other
                                    //	N = not checked out

                                    string vaultStatusChar = (objFileVer.File.CheckedOut == false) ? "N" : (objFileVer.File.CheckedOutUserId == this.m_vdfConn.UserID) ? "M" : "O";

                                    // SEND OPEN BACK TO GRID
                                    string reply = String.Empty;
                                    // Traced results: not checked out and locked gives "LX", not
                                    // checked out and unlocked gives "NX". Checked out by the
                                    // connected user gives "MX", and checked out by anyone else
                                    // gives "OX", whatever Locked holds.
                                    if (vaultStatusChar == "N" && objFileVer.File.Locked == true)
                                        reply = "L";
                                    else
                                        reply = vaultStatusChar;
                                    // The trailing "X" is appended to every status string, so the
                                    // grid always receives two characters.
                                    reply += "X";	// WANT TO SEND AN ADVANCED FLAG BACK TO THE GRID

                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, reply));
                                    break;

                                case "Revision":
                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, objFileVer.RevisionInfo.RevisionLabel));
                                    break;

                                case "State":
                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, objFileVer.LifecycleInfo.StateName));
                                    break;

                                case "CategoryName(Ver)":							
                                    objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, objFileVer.CategoryInfo.CategoryName));
                                    break;
                            }

                        }

                        // STANDARD PROPERTIES
                        if (objProperty.DataType == Connectivity.Request.Foundation.Currency.PropertyDefinition.EDataType.DataType_DateTime)
                        {
                            // CONVERT TO CLIENT CURRENT TIMEZONE
                            long propId = objProperty.Id;
                            // A date column with a DependencyId shows the value stored under that
                            // other definition, so the lookup uses that id instead.
                            if (objProperty.DependencyId != 0)
                            {
                                propId = objProperty.DependencyId;
                            }

                            // This check runs for internal and non-internal date columns alike. It
                            // finds only an item already in the list for this object, either from
                            // the gateway or from the switch above.
                            WebPropertyItem itemObjProperty = objProperties.Find(delegate(WebPropertyItem pi) { return pi.ObjectId == objectId && pi.PropertyDefinitionId == propId; });

                            if (itemObjProperty != null && itemObjProperty.Value != null)
                            {
                                // The value must be convertible by Convert.ToDateTime; a string
                                // that is not a date throws here.
                                DateTime origDTValue = Convert.ToDateTime(itemObjProperty.Value);

                                // DateTime.MinValue is treated as no date, and the item's value is
                                // cleared to null below.
                                if (origDTValue != DateTime.MinValue)
                                {
                                    // Use the language of the client browser
                                    string browserLanguage = HttpContext.Current.Request.ServerVariables["HTTP_ACCEPT_LANGUAGE"];

                                    // Create the culture info object
                                    System.Globalization.CultureInfo ci = LocaleUtil.GetCultureInfo(browserLanguage);

                                    // With a dependency, a new formatted item is added under this
                                    // column's own id and the source item is left as fetched.
                                    // Otherwise the fetched item is overwritten with the formatted
                                    // string.
                                    if (objProperty.DependencyId != 0)
                                        objProperties.Add(new WebPropertyItem(objectId, objProperty.Id, origDTValue.ToString(objProperty.FormatString, ci.DateTimeFormat)));
                                    else
                                        itemObjProperty.Value = origDTValue.ToString(objProperty.FormatString, ci.DateTimeFormat);
                                }
                                else
                                    itemObjProperty.Value = null;
                            }
                        }

                    }
                }
            }

            propertyDefIDsForValues.Clear();
            propertyDefIDsForValues = null;

            return objProperties;
        }

        public bool IsReleasedFileOnly
        {
            get
            {
                // Read from configuration for this connection's server and vault on every access;
                // nothing is cached.
                ConfigMgr objConfigMgr = new ConfigMgr(this.m_vdfConn.Server, this.m_vdfConn.Vault);
                return objConfigMgr.NodeValueIsTrue("DisplayReleasedFileOnly");
            }
        }

        public bool IsReleasedRevision(long iterationId)
        {
            // Each call builds a new filter over the shared gateway.
            FileRevisionFilter filter = new FileRevisionFilter(this.m_fileGateway);
            return filter.IsReleasedRevision(iterationId);
        }

    }
}
