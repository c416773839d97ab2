/*
 * Resolves which property definition IDs appear as columns in a file view, keyed by a service name
 * such as FileList or FileUses. LoadProperties reads the stored column list, falls back to the
 * stored defaults, and then to a hardcoded list for the service, writing back whatever it fills
 * in. It then forces the file-name column into place and rewrites the column list if it moved. The
 * FileList defaults depend on Global.EnableCheckOutWorkflows, so they reflect the flag read at
 * application start.
 */
using System;
using System.Collections.Generic;
using Connectivity.WebClient.Framework;

namespace Connectivity.WebClient.Application
{
    /// <summary>
    /// Summary description for WebFilePersistentObject
    /// </summary>
    public class WebFilePersistentObject : IPersistentObject
    {
        /// <summary>
        /// Stays empty with the parameterless constructor until ServiceName is set.
        /// </summary>
        private string m_serviceName = string.Empty;

        public WebFilePersistentObject() { }
        public WebFilePersistentObject(string serviceName)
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

            // The logon info supplies the server and vault names that scope the stored
            // configuration.
            PSSecurityContext security = new PSSecurityContext();
            security.LoadLogonInfo();
            ConfigMgr cm = new ConfigMgr(security.Server, security.Vault);

            propDefs = cm.GetConfigNodeLongListByNodeName(serviceName, ConfigType.ColumnProperty);

            // Stored column choices win; the defaults are consulted only when none are stored or
            // the stored list is empty.
            if (propDefs == null || propDefs.Count == 0)
            {
                propDefs = cm.GetConfigNodeLongListByNodeName(serviceName, ConfigType.DefaultProperty);
                if (propDefs == null || propDefs.Count == 0)
                {
                    switch (serviceName)
                    {
                        case "FileList":
                            propDefs = LoadFileListDefaultPropertyDefList();
                            break;

                        case "FileUses":
                            propDefs = LoadFileUsesDefaultPropertyDefList();
                            break;

                        case "FileHistory":
                            propDefs = LoadFileHistoryDefaultPropertyDefList();
                            break;

                        case "FileWhereUsed":
                            propDefs = LoadFileWhereUsedDefaultPropertyDefList();
                            break;

                        // Other service names leave the list as the configuration returned it.
                        default:
                            break;
                    }

                    // Stores the hardcoded defaults so later loads find them in configuration.
                    cm.Write(serviceName, ConfigType.DefaultProperty, propDefs);
                }

                // Seeds the column list from the defaults, so the next load takes the first
                // branch.
                cm.Write(serviceName, ConfigType.ColumnProperty, propDefs);
            }

            //FileName column must be placed at index 0 for columns to be corectrly displayed in all file views
            bool columnsChanged = false;
            // If the file name is missing it is inserted at index 0 for every service. Example:
            // [Rev, Comment] becomes [FileName, Rev, Comment].
            if (!propDefs.Contains(FileGateway.FileName)) //fileName is not included in default property
            {
                propDefs.Insert(0, FileGateway.FileName);
                columnsChanged = true;
            }
            else //FileName is included in default property
            {
                // Only these two services move an existing file-name column to the front; FileList
                // keeps it at index 1, after the category glyph.
                if (serviceName == "FileUses" || serviceName == "FileWhereUsed")
                {//for FileUses or FileWhereUsed serice is is required to be alwasy FileName at 0 position
                    int indexOfFileName = propDefs.IndexOf(FileGateway.FileName);
                    // Example: [Rev, FileName, Comment] has the file name at index 1, so it
                    // becomes [FileName, Rev, Comment]; an index of 0 needs no change.
                    if (indexOfFileName > 0)
                    {
                        propDefs.RemoveAt(indexOfFileName);
                        propDefs.Insert(0, FileGateway.FileName);
                        columnsChanged = true;
                    }
                }
            }

            if (columnsChanged)
            {
                // Persists the corrected order so later loads return it unchanged.
                cm.OverWrite(serviceName, ConfigType.ColumnProperty, propDefs);
            }

            return propDefs;
        }

        #endregion
        #region Private Section
        /// <summary>
        /// Only this default list places another column, the category glyph, before the file name.
        /// </summary>
        private static List<long> LoadFileListDefaultPropertyDefList()
        {
            List<long> propDefs = new List<long>();

            propDefs.Add(FileGateway.CategoryGlyph);
            propDefs.Add(FileGateway.FileName);
            propDefs.Add(FileGateway.RevisionNumberVersion);
            propDefs.Add(FileGateway.LifeCycleState);
            propDefs.Add(FileGateway.CreatedByUserName);
            //set this propery only if chekout is enabled
            if (Global.EnableCheckOutWorkflows)
            {
                // Added only when check-out workflows were enabled at application start, so the
                // FileList defaults have seven or eight columns.
                propDefs.Add(FileGateway.CheckOutUserName);
            }
            propDefs.Add(FileGateway.CheckInDate);
            propDefs.Add(FileGateway.Comment);

            return propDefs;
        }

        private static List<long> LoadFileUsesDefaultPropertyDefList()
        {
            //the First column file name will be replaced with a different column:
            //FilesUsedExternalReferenceYes/NoName
            return new List<long>() { 
                FileGateway.FileName,   
                FileGateway.RevisionNumberVersion, 
                FileGateway.LifeCycleStateVer,
                FileGateway.CreatedByUserName, 
                FileGateway.CheckInDate,
                FileGateway.Comment };
        }

        /// <summary>
        /// Unlike the other defaults, the history view also lists the version column.
        /// </summary>
        private static List<long> LoadFileHistoryDefaultPropertyDefList()
        {
            return new List<long>() { 
                FileGateway.FileName,   
                FileGateway.Version, 
                FileGateway.RevisionNumberVersion, 
                FileGateway.LifeCycleStateVer,
                FileGateway.CreatedByUserName, 
                FileGateway.CheckInDate, 
                FileGateway.Comment};
        }

        private static List<long> LoadFileWhereUsedDefaultPropertyDefList()
        {
            //the First column file name will be replaced with a different column: 
            //FilesWhereUsedAssociationTypName
            return new List<long>() { 
                FileGateway.FileName,   
                FileGateway.RevisionNumberVersion, 
                FileGateway.LifeCycleStateVer,
                FileGateway.CreatedByUserName, 
                FileGateway.CheckInDate,
                FileGateway.Comment };
        }
        #endregion
    }
}
