using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using Connectivity.ClientShared.Doc.Presentation.API.Dialogs;
using Connectivity.ClientShared.Doc.Presentation.API.Utils;
using Connectivity.ClientShared.Doc.Presentation.API.Utils.Constants;
using Connectivity.ClientShared.Doc.API;
using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Common.Vault;
using Connectivity.Explorer.Framework;
using Connectivity.Proxies.Utils;
using Connectivity.Proxies.Replication;
using Connectivity.Request.Foundation;
using Connectivity.Request.Common;
using Connectivity.Request.Item;
using Connectivity.Request.Document;
using Connectivity.Services.ChangeOrder;
using Connectivity.Services.Document;
using Connectivity.Services.Item;

using Autodesk.Connectivity.WebServices;
using File = Connectivity.Services.Document.File;

namespace Connectivity.Explorer.Item
{
    [AssociatedObjectType(Type = typeof(ItemRevisionExplorerObject))]
    public class ManageOwnershipCommand : ItemRevCommandBase
    {
        #region Local variables
        //column names
        private const string GroupFieldName = "Group";
        private const string EntityFieldName = "Entity"; 
        private const string EntityErrorFieldName = "EntityError";

        //HelpKeyword
        private const string HelpKeyword = "ID_MANAGE_OWNERSHIP_ITEM.htm";

        //Used to create a DataSource UI object to bind to the Grid in the Status dialog
        private LongArray[] m_groupedEntities;        

        //Easy ways of querying back from the server and getting ItemRevision and File objects
        private Dictionary<long, ItemRevisionExplorerObject> m_itemRevisionMap = new Dictionary<long, ItemRevisionExplorerObject>();
        private Dictionary<long, File> m_fileMap = new Dictionary<long, File>();
        #endregion

        #region ICommand overrides
        /// <summary>
        /// Default Constructor
        /// </summary>
        public ManageOwnershipCommand()
        {
        }

        /// <summary>
        /// OnExecute pulls together UI logic and code to call the Ownership Service methods.
        /// </summary>
        /// <param name="context">This object is used to contain state information about an Execute event</param>
        public override void OnExecute(ExplorerCommandContext context)
        {
            //Get the current selection from the frameworks selection set
            ExplorerSelectionSet currentSelectionSet = context.CurrentSelectionSet;

            //If no selection then bail
            if (currentSelectionSet == null || currentSelectionSet.Objects.Count < 1)
            {
                return;
            }

            //Clear cached dictionaries
            m_itemRevisionMap.Clear();
            m_fileMap.Clear();

            //Create the map between the selected ItemRevisions and their EntityMasterIds
            //Need to do this here because we may be "hijacking" EntityMasterIds from File objects
            Dictionary<long, EntityOwnershipDataModel> idToRevisionMap = new Dictionary<long, EntityOwnershipDataModel>(currentSelectionSet.Objects.Count);
            List<long> masterIds = new List<long>(currentSelectionSet.Objects.Count);
            foreach (object selectedObject in currentSelectionSet.Objects)
            {
                long masterId = -1;
                string name = string.Empty;
                ItemRevisionExplorerObject itemRev = selectedObject as ItemRevisionExplorerObject;
                if (null != itemRev)
                {
                    masterId = itemRev.ItemRevision.EntityMasterId;
                    name = itemRev.Name;
                }
                else
                {
                    ItemUIObject itemUI = selectedObject as ItemUIObject;
                    if (null != itemUI)
                    {
                        masterId = itemUI.ItemRevision.ItemRevision.EntityMasterId;
                        name = itemUI.ItemRevision.Name;
                        itemRev = itemUI.ItemRevision;
                    }
                }
                // Only objects with a master id, a non-empty name and a resolved revision get into
                // the maps, and selecting the same master id twice leaves a single entry.
                if (-1 != masterId && String.Compare(name, string.Empty) != 0 && null != itemRev)
                {
                    m_itemRevisionMap[masterId] = itemRev;
                    idToRevisionMap[masterId] = new EntityOwnershipDataModel(masterId, name, FrameworkImages.GetImage(FrameworkImages.ImageIds16.genericFile_16x16), Resource.ItemOwnershipImageTooltip, string.Empty, string.Empty, false);
                    masterIds.Add(masterId);
                }
            }

            //Build a list of Workgroup objects for the Manage Ownership dialog
            Dictionary<long, WorkgroupObject> workgroupMap = new Dictionary<long, WorkgroupObject>();
            Wkgrp[] workgroups = ReplicationServiceMethods.GetAllWorkgroups(CommonProxyInfo.Instance.SecurityContext);
            foreach (Wkgrp workgroup in workgroups)
            {
                workgroupMap[workgroup.Id] = new WorkgroupObject(workgroup);
            }
            WorkgroupObject localWorkgroupObject = new WorkgroupObject(ReplicationServiceMethods.GetLocalWorkgroup(CommonProxyInfo.Instance.SecurityContext));

            //Get the ownership data for the selected ItemRevisions
            EntOwn[] ownerships = ReplicationServiceMethods.GetOwnershipByEntityId(CommonProxyInfo.Instance.SecurityContext, masterIds.ToArray());
            foreach (EntOwn ownership in ownerships)
            {
                bool canTakeOwnership = false;
                // An entity owned by the local workgroup can always be reassigned; one owned by
                // another workgroup can only be reassigned once its lease has expired.
                if (localWorkgroupObject.Workgroup.Id == ownership.WkgrpId)
                {
                    canTakeOwnership = true;
                }
                else
                {
                    canTakeOwnership = ownership.IsExp;
                }
                // These indexers assume the server returns only requested entity ids and only
                // workgroups listed by GetAllWorkgroups; anything else throws
                // KeyNotFoundException.
                idToRevisionMap[ownership.EntId].CurrentOwner = workgroupMap[ownership.WkgrpId].ToString();
                idToRevisionMap[ownership.EntId].LeasedUntil = ownership.ExpDate.ToString();
                idToRevisionMap[ownership.EntId].CanAssignOwnership = canTakeOwnership;
            }

            //Create the list of EntityDataModels that the ManageOwnership dialog wants
            List<EntityOwnershipDataModel> entities = new List<EntityOwnershipDataModel>();
            foreach (KeyValuePair<long, EntityOwnershipDataModel> entity in idToRevisionMap)
            {
                entities.Add(entity.Value);
            }

            //Create, open, and if approved take the user's input from, The Manage Ownership dialog
            ManageOwnershipForm form = new ManageOwnershipForm(entities, true, false);
            form.SetHelpKeyword(HelpKeyword);
            if ((DialogResult.OK == form.ShowDialog()) && form.SelectedEntityIds.Count > 0)
            {
                ManageOwnership(form.AssignedWorkgroup, form.SelectedEntityIds, form.Minutes, form.PairItemsAndFiles, form.IncludeDocumentation);
                // Every selected object is refreshed, even those that were not picked in the
                // dialog, because ownership of any of them may have changed.
                foreach (IExplorerObject explorerObject in context.CurrentSelectionSet.Objects)
                {
                    context.ChangeList.OnUpdate(explorerObject, false);
                }
            }
        }

        /// <summary>
        /// Update the command state, like whether command is available, checked, etc.
        /// </summary>
        /// <param name="context">
        /// This object is used to contain state information about an Update event
        /// </param>        
        public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
        {
            commandState.Visible = false;
            commandState.Enabled = false;

            //Get the current selection from the frameworks selection set
            ExplorerSelectionSet currentSelectionSet = context.CurrentSelectionSet;
            if (currentSelectionSet == null)
            {
                return;
            }

            // The command stays hidden while the local workgroup is still in the SEED replication
            // state.
            if (VaultExplorerAppBase.Instance.LocalWorkgroup.ReplState == ReplicationState.SEED)
            {
                return;
            }
            commandState.Visible = true;
            commandState.Enabled = currentSelectionSet.Objects.Count > 0;
            foreach (object item in currentSelectionSet.Objects)
            {
                // A single object that is neither an item revision nor an item UI object hides the
                // whole command for a mixed selection.
                if (!(item is ItemRevisionExplorerObject) && !(item is ItemUIObject))
                {
                    commandState.Visible = false;
                    commandState.Enabled = false;
                    break;
                }
            }
        }
        #endregion

        #region Miscellaneous Code to Support Above Methods
        /// <summary>
        /// This simply holds data that is passed to the ManageOwnershipForm's BackgroundWorker thread.
        /// </summary>
        public class ManageItemOwnershipThreadData
        {
            public ManageItemOwnershipThreadData(ICommonProgressReporter progressReporter, Wkgrp workgroup, List<long> selectedEntityIds, int minutes, bool pairItemsAndFiles, bool includeDocumentation)
            {
                ProgressReporter = progressReporter;
                Workgroup = workgroup;
                SelectedEntityIds = selectedEntityIds;
                Minutes = minutes;
                PairItemsAndFiles = pairItemsAndFiles;
                IncludeDocumentation = includeDocumentation;
            }

            public ICommonProgressReporter ProgressReporter { get; set; }
            public Wkgrp Workgroup { get; set; }
            public List<long> SelectedEntityIds { get; set; }
            public int Minutes { get; set; }
            public bool PairItemsAndFiles { get; set; }
            public bool IncludeDocumentation { get; set; }
        }

        /// <summary>
        /// Manage Ownership, this is the interaction with the ReplicationService.
        /// </summary>
        private void ManageOwnership(Wkgrp workgroup, List<long> selectedEntities, int minutes, bool pairItemsAndFiles, bool includeDocumentation)
        {

            // ShowDialog blocks until the worker finishes and the completed handler has run, so
            // the status dialog appears before the refresh in OnExecute.
            using (CommonProgressDlg progressDialog = new CommonProgressDlg(Resource.ItemOwnershipProgressDialogTitle, Resource.ItemOwnershipProgressDialogMessage1, Resource.ItemOwnershipProgressDialogMessage2, string.Empty, true))
            {
                ManageItemOwnershipThreadData argument = new ManageItemOwnershipThreadData(progressDialog, workgroup, selectedEntities, minutes, pairItemsAndFiles, includeDocumentation);
                progressDialog.DoWork += new DoWorkEventHandler(ManageOwnership_DoWork);
                progressDialog.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ManageOwnership_Completed);
                progressDialog.Argument = argument;
                // Cancelling is switched off so the transfer always runs through to completion
                // once it has started.
                progressDialog.AllowCancel = false; //Can't cancel, as this would cripple the database
                progressDialog.ShowDialog();
            }
        }

        /// <summary>
        /// This method actually does the Manage Ownership code (the async part of the operation).
        /// </summary>
        private void ManageOwnership_DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = null;
            try
            {
                ManageItemOwnershipThreadData args = e.Argument as ManageItemOwnershipThreadData;

                if (args.PairItemsAndFiles)
                {
                    // m_fileMap is replaced here on the worker thread and read later by the
                    // completed handler on the UI thread. When pairing is off, it keeps the state
                    // cleared in OnExecute, so it is empty.
                    m_fileMap = GetPairedFiles(args.SelectedEntityIds);
                }
                // Documentation is looked up only from paired files, so with pairing off
                // IncludeDocumentation has no effect.
                if (args.IncludeDocumentation && m_fileMap != null && m_fileMap.Count > 0)
                {
                    AddRelatedDocumentationFiles();
                }
                
                //for each EntityMasterId object we need to create its own group, this gives the user detailed info.
                m_groupedEntities = new LongArray[args.SelectedEntityIds.Count + (m_fileMap != null ? m_fileMap.Count : 0)];
                for (int i = 0; i < args.SelectedEntityIds.Count; i++)
                {
                    m_groupedEntities[i] = new LongArray();
                    m_groupedEntities[i].Items = new long[] { args.SelectedEntityIds[i] };
                }
                
                //Create LongArray objects, one per group. One group per File MasterId that contains all the 
                //Versions of the design visualization files linked to that File.
                if (m_fileMap != null && m_fileMap.Count > 0)
                {
                    Dictionary<long, List<FileVersion>> fileMasterToDesignVisualizationMap = 
                        OwnershipUtils.GetRelatedDesignVisualizationFiles(new List<Connectivity.Services.Document.File>(m_fileMap.Values));
                    int i = 0;
                    foreach (KeyValuePair<long, List<FileVersion>> kvp in fileMasterToDesignVisualizationMap)
                    {
                        //We need to put these groups at the end of the array of LongArrays so that the Status report is
                        //easier to read. We start our indexing after the total number of items in the selection.
                        int index = i + args.SelectedEntityIds.Count;
                        m_groupedEntities[index] = new LongArray();
                        // Slot 0 holds the file's own master id and slots 1..n hold its linked
                        // design visualization files, so each file group is transferred together
                        // and shown together in the status grid.
                        m_groupedEntities[index].Items = new long[fileMasterToDesignVisualizationMap[kvp.Key].Count + 1];
                        m_groupedEntities[index].Items[0] = kvp.Key;
                        for (int j = 0; j < fileMasterToDesignVisualizationMap[kvp.Key].Count; j++)
                        {
                            m_groupedEntities[index].Items[j + 1] = fileMasterToDesignVisualizationMap[kvp.Key][j].File.MasterId;
                            if (!m_fileMap.ContainsKey(fileMasterToDesignVisualizationMap[kvp.Key][j].File.MasterId))
                            {
                                // Visualization files are added to m_fileMap only so GetEntityName
                                // can later resolve their names when the status grid is built;
                                // they are not given groups of their own.
                                m_fileMap[fileMasterToDesignVisualizationMap[kvp.Key][j].File.MasterId] = fileMasterToDesignVisualizationMap[kvp.Key][j].File; 
                            }
                        }
                        i++;
                    }
                }

                //Execute the web service method that any and all Manage Ownership code relies upon
                XferStatus[] ret = ReplicationServiceMethods.TransferEntityGroupOwnership(CommonProxyInfo.Instance.SecurityContext, args.Workgroup.Id, m_groupedEntities, args.Minutes);
                e.Result = ret;
            }
            catch (Exception ex)
            {
                // Exceptions are passed back through Result rather than thrown, so
                // ManageOwnership_Completed can show them on the UI thread.
                e.Result = ex;
            }
        }

        /// <summary>
        /// If the user chooses the pair the selected ItemRevisions with their underlying Files we need to query for this data
        /// </summary>
        private Dictionary<long, File> GetPairedFiles(List<long> selectedEntities)
        {
            Dictionary<long, File> fileMap = new Dictionary<long, File>();
            foreach (long masterId in selectedEntities)
            {
                // Every id passed in must come from m_itemRevisionMap, otherwise the indexer
                // throws.
                List<FileAssociation> fileAssocs = m_itemRevisionMap[masterId].ItemRevision.GetFileAssociations(FileAssociation.AssociationType.UpDown);
                if (null != fileAssocs) 
                {
                    foreach (FileAssociation assoc in fileAssocs)
                    {
                        //Exclude any parent child relationships, and also don't include duplicate files, we create the proxy
                        //objects to be safe because we don't want to mess the ACM DocumentServices File object cache.
                        if (!fileMap.ContainsKey(assoc.FileIterationID) && assoc.FileLinkType != ItemFileLinkType.File_Parent_Child &&
                            assoc.FileCloaked == false)
                        {
                            Connectivity.Services.Document.File file = DocServices.Instance.GetFileByVersionId(assoc.FileIterationID);
                            if (null != file)
                            {
                                // The result becomes m_fileMap, whose keys are used as file master
                                // ids in the transfer groups and in GetEntityName.
                                fileMap[file.MasterId] = file;
                            }
                        }
                    }
                }
            }
            return fileMap;
        }

        private void AddRelatedDocumentationFiles()
        {
            List<FileVersion> fileVers = new List<FileVersion>(m_fileMap.Count);
            foreach (KeyValuePair<long, File> entry in m_fileMap)
            {
                fileVers.Add(entry.Value.FileVersion);
            }
            IEnumerable<List<EntityRelationship>> fileRelationships = OwnershipUtils.GetRelatedDocumentationFiles(fileVers);
            foreach (List<EntityRelationship> docFileRelSet in fileRelationships)
            {
                foreach (EntityRelationship rel in docFileRelSet)
                {
                    if (!m_fileMap.ContainsKey(rel.Parent.Entity.EntityMasterId))
                    {
                        // Only the parent side of each relationship is added, and its entity is
                        // cast to FileVersion. The first file seen for a master id wins.
                        m_fileMap[rel.Parent.Entity.EntityMasterId] = ((FileVersion)rel.Parent.Entity).File;
                    }
                }
            }
        }

        /// <summary>
        /// This method is the UI call back from the asynchronous thread that reports the Manage Ownership errors back to the user.
        /// </summary>
        private void ManageOwnership_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null result means no status came back, so nothing is shown.
            if (null == e.Result)
            {
                return;
            }

            //If we have an exception create and show our default error dialog
            if (e.Result is Exception)
            {
                CommonMessageBox.Show(e.Result as Exception);
                return;
            }

            //If we have XferStatus then show it
            XferStatus[] ret = e.Result as XferStatus[];
            if (null != ret)
            {
                int successCount = 0;
                DataTable statusDataSource = BuildDataSource(ret, ref successCount);

                ManageOwnershipStatusDialog mosh = new ManageOwnershipStatusDialog(successCount, Resource.manageOwnershipStatusGridHeader, statusDataSource, mergeAvailable: true);
                mosh.ShowDialog();
            }
            else //or just show the simple success message
            {
                CommonMessageBox.Show(Resource.entityOwnershipSuccessfulAssignmentMessage, Resource.entityOwnershipSuccessfulAssignmentDialogTitle,
                             ButtonType.OK, MessageBoxIcon.Information);
            }            
           
        }


        /// <summary>
        /// This method creates the UI _bindable_ rows in the dialog's grid. It glances at the current selection and
        /// newly minted ownership information and puts them together in the grid for the user to see.
        /// </summary>
        /// <returns>DataTable with the status information for each row of entities transferred.</returns>
        private DataTable BuildDataSource(XferStatus[] results, ref int successCount)
        {
            //build a map between incoming ID and its corresponding result
            Dictionary<long, XferStatus> resultMap = new Dictionary<long, XferStatus>();
            foreach (XferStatus r in results)
            {
                // If the same id comes back more than once, the later status replaces the earlier
                // one.
                resultMap[r.EntId] = r;
            }

            //count successes while iterating over the loop anyway
            successCount = 0;

            //now build the datasource using both collections for the grid
            DataTable source = new DataTable();
            List<DataColumn> fields = GetDataColumns();
            source.Columns.AddRange(fields.ToArray());
            // Rows follow group order, so item results come first and file groups come after them.
            foreach (LongArray group in m_groupedEntities)
            {
                string groupEntityName = string.Empty;
                foreach (long entityMasterId in group.Items)
                {
                    // The first id in each group gives its name, which is the item revision for
                    // item groups and the owning file for file groups, so every row in a group
                    // shows the same Group value.
                    if (StringUtils.IsNullOrEmpty(groupEntityName))
                    {
                        groupEntityName = GetEntityName(entityMasterId);
                    }
                    string errorField = string.Empty;
                    // The indexer throws if the server returned no status for a master id that was
                    // sent in a group, so every grouped id is expected to have a matching
                    // XferStatus.
                    if (!resultMap[entityMasterId].IsSuccess)
                    {
                        errorField = String.Format(SoapExceptionParser.GetErrorCodeDescriptionRequestWrapper(resultMap[entityMasterId].ErrorCode), resultMap[entityMasterId].ErrorParam);
                    }
                    else
                    {
                        errorField = Resource.ownershipAssignmentSuccessfulText;
                        successCount++;
                    }
                    DataRow row = source.NewRow();
                    row[GroupFieldName] = groupEntityName;
                    row[EntityFieldName] = GetEntityName(entityMasterId);
                    row[EntityErrorFieldName] = errorField;
                    source.Rows.Add(row);
                }
            }
            
            return source;
        }

        /// <summary>
        /// Given the ID of an Entity being transferred we need to get its name to use in the columns
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private string GetEntityName(long id)
        {
            if (!m_itemRevisionMap.ContainsKey(id))
            {
                // Any id that is not a selected item revision is expected in m_fileMap, including
                // documentation and visualization files; an id found in neither map throws.
                return m_fileMap[id].Name;
            }
            return m_itemRevisionMap[id].Name;
        }

        /// <summary>
        /// Quick method to make UI columns for the Status Dialog.
        /// </summary>
        /// <returns></returns>
        private List<DataColumn> GetDataColumns()
        {
            List<DataColumn> columns = new List<DataColumn>();

            //Group field. Bit redundant, but lets the user know which Item or File a linked File belongs to
            // could imagine a case where you wouldn't know which Item/File the row is from
            DataColumn groupColumn = new DataColumn(GroupFieldName);
            groupColumn.Caption = Resource.ItemOwnershipGroupColumnTitle;
            columns.Add(groupColumn);

            //Entity Name
            DataColumn entityColumn = new DataColumn(EntityFieldName);
            entityColumn.Caption = Resource.ItemOwnershipNameColumnTitle;
            columns.Add(entityColumn);

            //Results (Success/Failure reasons)
            DataColumn errorColumn = new DataColumn(EntityErrorFieldName);
            errorColumn.Caption = Resource.ItemOwnershipResultColumnTitle;
            columns.Add(errorColumn);

            return columns;
        }
        #endregion
    }
}
