/*
 * Implements IEditPropertiesProvider for item revisions. GetEntitiesToAdd picks revisions with an
 * advanced search, and ReserveEntities stamps an editable iteration for each unrestricted
 * revision. UpdateEntity writes changed user-defined property values onto a freshly stamped
 * iteration and reports one result per change, while RemoveReservations deletes stamped iterations
 * again. UpdateUDPs and GetExistingUDPs read the iteration's current user-defined values and merge
 * the changes into them, so the service receives the full property set and the results can show
 * old values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Connectivity.Explorer.Document.Dialogs;
using Connectivity.Request.Foundation.Currency;
using Connectivity.Request.Foundation.Requests.Currency;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Common.Currency;
using Connectivity.ClientShared.Doc.Presentation.API.Dialogs;
using Connectivity.Explorer.Document;
using File = Connectivity.Services.Document.File;
using Connectivity.Services.Item;

// item property edits...

namespace Connectivity.Explorer.Item
{
    public class ItemEditPropertyProvider : IEditPropertiesProvider
    {
        public string GetAddMenuText()
        {
            return Resource.editPropertiesAddItemMenuText;
        }

        public List<IEntity> GetEntitiesToAdd()
        {
            List<IEntity> opertiesToAdd = new List<IEntity>();
            AdvancedSearchForm advSearchForm = new AdvancedSearchForm(true, true);
            advSearchForm.MultiSelect = true;
            advSearchForm.CloseOnDoubleClick = true;
            advSearchForm.SetInitialSearchProvider(ExplorerApp.PropertyManager.GetProviderCache(typeof(ItemRevisionExplorerObject)));
            // The search opens on the item revision provider with multi-select enabled. A
            // cancelled dialog returns an empty list, and only selected objects whose contained
            // object is an IEntity are collected.
            if (advSearchForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                foreach (IExplorerObject obj in advSearchForm.SelectionSet.Objects)
                {
                    if (obj.ContainedObject is IEntity)
                    {
                        opertiesToAdd.Add(obj.ContainedObject as IEntity);
                    }
                }
            }
            return opertiesToAdd;
        }

        public List<IEntity> ReserveEntities(List<IEntity> entitiesToReserve, out Dictionary<IEntity, RequestStringInformation> restrictions)
        {
            // restrictions always receives a new dictionary, even when nothing is restricted;
            // entities that are not ItemRevision are skipped and appear in neither output.
            restrictions = new Dictionary<IEntity, RequestStringInformation>();
            List<ItemRevision> editItems = new List<ItemRevision>();
            ItemRevision itemRev = null;
            ItemRevision newItemRev = null;
            {
                foreach (IEntity entity in entitiesToReserve)
                {
                    itemRev = entity as ItemRevision;
                    if (itemRev == null) continue;
                    newItemRev = null;
                    try
                    {
                        bool restricted = false;
                        // A revision is restricted when its master is not locally owned, or when
                        // it is locally owned but has a non-zero LifecycleID; only unrestricted
                        // revisions get a new editable iteration.
                        if (GeneralUtils.IsLocalOwned(new long[] { itemRev.EntityMasterId }))
                        {
                            if (itemRev.LifecycleID != 0)
                                restricted = true;
                        }
                        else
                            restricted = true;

                        if (restricted)
                        {
                            restrictions.Add(itemRev, new RequestStringInformation(Framework.ExplorerApp.Instance.Title, Resource.IDS_ITEM_LOCKED));
                        }
                        else
                        {
                            // The caller gets back the new iteration, not the input revision, so
                            // the returned list can be shorter than the input and holds different
                            // objects.
                            newItemRev = ItemServices.Instance.EditItemRevision(itemRev);
                        }
                    }
                    catch
                    {
                        // Any failure while checking or creating the iteration is recorded as a
                        // restriction for that revision, and the loop continues with the next
                        // entity.
                        restrictions.Add(itemRev, new RequestStringInformation(Framework.ExplorerApp.Instance.Title, "Item is edited by another user!"));
                    }
                    if (newItemRev != null)
                        editItems.Add(newItemRev);
                }
            }
            {
                List<IEntity> retEntities = new List<IEntity>();
                foreach (ItemRevision itemRevision in editItems)
                    retEntities.Add(itemRevision);
                return retEntities;
            }
        }

        public List<IEntity> RemoveReservations(List<IEntity> entites)
        {
            List<ItemRevision> reserevedRevs = new List<ItemRevision>();
            foreach (IEntity entity in entites)
            {
                if (entity is ItemRevision)
                    reserevedRevs.Add((ItemRevision)entity);
            }
            // All ItemRevision entities are deleted in a single service call, and the same
            // revisions are returned as IEntity; other entity types are ignored.
            ItemServices.Instance.DeleteItemIterations(reserevedRevs);
            {
                List<IEntity> retEntities = new List<IEntity>();
                foreach (ItemRevision itemRevision in reserevedRevs)
                    retEntities.Add(itemRevision);
                return retEntities;
            }
        }

        public bool IsPropertyEditableForEntity(IEntity entity, PropertyDefinition propDef)
        {
            //By default used to allow editing
            string sourceProvider = string.Empty;
            ItemRevision revision = entity as ItemRevision;
            // Only primary file associations are checked, and the content source provider of the
            // first one linked as an attachment or special attachment is used. With no such link,
            // sourceProvider stays empty and ItemUI.IsPropertyEditable decides from that empty
            // name.
            List<FileAssociation> fileAssociations = revision.GetFileAssociations(FileAssociation.AssociationType.Primary);
            if (fileAssociations.Count > 0)
            {
                foreach (FileAssociation assoc in fileAssociations)
                {
                    if (assoc.FileLinkType == ItemFileLinkType.Attachment || assoc.FileLinkType == ItemFileLinkType.SpecialAttachment)
                    {
                        sourceProvider = Explorer.Document.RequestWrapper.GetContentSourceProviderRequestWrapper(assoc.FileIterationID).SystemName;
                        break;
                    }
                }
            }

            return ItemUI.IsPropertyEditable(sourceProvider, propDef);
        }
        public IEntity UpdateEntity(IEntity entity, Dictionary<PropertyDefinition, object> changes, bool syncOnly, string newIterationComment,
            out List<Result> results)
        {
            ItemRevision revision = entity as ItemRevision;
            string errorMessage = string.Empty;
            Dictionary<long, object> oldValues = new Dictionary<long, object>();
            ItemRevision newIteration = null;
            try
            {
                // Every update stamps a new iteration from the given revision, and the properties
                // are written to that iteration rather than to the input.
                newIteration = ItemServices.Instance.EditItemRevision(revision);
                // UpdateUDPs returns existing and changed user-defined properties together and
                // fills oldValues, so the write below sends the complete set, not just the
                // changes.
                List<PropertyItem> properties = UpdateUDPs(newIteration.IterationID, changes, ref oldValues);
                long[] itemIds = new long[1] { newIteration.Id };
                long[] propDefIds = new long[properties.Count];
                object[] values = new object[properties.Count];
                int n = 0;
                foreach (PropertyItem property in properties)
                {
                    propDefIds[n] = property.PropertyDefinitionID;
                    if (property.Value is DateTime)
                    {
                        DateTime dtm = (DateTime)property.Value;
                        // DateTime values not already Local are relabelled as Local with
                        // SpecifyKind, which keeps the clock time: 10:00 UTC is sent as 10:00
                        // local, not converted.
                        if (dtm.Kind != DateTimeKind.Local)
                            dtm = DateTime.SpecifyKind(dtm, DateTimeKind.Local);

                        values[n++] = dtm;
                    }
                    else
                        values[n++] = property.Value;
                }
                ItemServices.Instance.UpdateItemProperties(itemIds, propDefIds, values);
            }
            catch (Exception ex)
            {
                // On any failure the new iteration is deleted and the exception message is kept,
                // and that message marks every result below as failed.
                List<ItemRevision> editedItems = new List<ItemRevision>() { newIteration };
                ItemServices.Instance.DeleteItemIterations(editedItems);
                errorMessage = ex.Message;
            }
            results = new List<Result>();
            if (changes != null && changes.Count > 0)
            {
                foreach (KeyValuePair<PropertyDefinition, object> change in changes)
                {
                    // All changes share one outcome. Each result carries the old value from
                    // oldValues, or an empty string when the property had no earlier value.
                    bool success = string.IsNullOrEmpty(errorMessage);
                    string message = success ? Resource.IDS_EDIT_PROPERTY_SUCCESSFULLY : errorMessage;
                    object oldValue = oldValues.Keys.Contains(change.Key.Id) ? oldValues[change.Key.Id] : string.Empty;
                    results.Add(new Result(revision.Name, change.Key.DisplayName, success, oldValue, change.Value, message));
                }
            }
            else
            {
                // With no changes, a single successful "no changes" result is reported.
                results.Add(new Result(revision.Name, null, true, null, null, Resource.IDS_EDIT_PROPERTY_NO_CHANGES));
            }

            // A null return signals failure to the caller; on success the new iteration is
            // returned.
            if (newIteration == null || !string.IsNullOrEmpty(errorMessage))
                return null;
            else
                return newIteration;
        }

        /// <summary>
        /// Merges the changed UDP values into the existing UDPs of the iteration
        /// </summary>
        /// <param name="iterationId"> Iteration whose UDPs are read</param>
        /// <param name="changes"> New values per property definition</param>
        /// <param name="oldValues"> Receives the previous values per property definition id</param>
        private List<PropertyItem> UpdateUDPs(long iterationId, Dictionary<PropertyDefinition, object> changes, ref Dictionary<long, object> oldValues)
        {
            List<PropertyItem> existingProperties = GetExistingUDPs(iterationId);
            {
                Dictionary<long, PropertyItem> retDictionary = new Dictionary<long, PropertyItem>();
                foreach (PropertyItem propertyItem in existingProperties)
                {
                    // oldValues is filled with each existing value, keyed by definition id, before
                    // any change is applied.
                    if (oldValues.Keys.Contains(propertyItem.PropertyDefinitionID))
                        oldValues[propertyItem.PropertyDefinitionID] = propertyItem.Value;
                    else
                        oldValues.Add(propertyItem.PropertyDefinitionID, propertyItem.Value);
                    // Existing items are indexed by PropertyDefinitionID; a repeated id among them
                    // would make Add throw.
                    retDictionary.Add(propertyItem.PropertyDefinitionID, propertyItem);
                }
                foreach (PropertyDefinition propDef in changes.Keys)
                {
                    if (retDictionary.Keys.Contains(propDef.Id))
                    {
                        // A change to an existing property overwrites the Value of that same
                        // PropertyItem, which is also held in existingProperties, so the returned
                        // list reflects it.
                        retDictionary[propDef.Id].Value = changes[propDef];
                    }
                    else
                    {
                        // A change with no existing value gets a new PropertyItem numbered
                        // Count+1. Example: existing ids 5 and 9 with changes for 9 and 12 replace
                        // item 9's value and add 12 numbered 3, so three items are returned.
                        retDictionary.Add(propDef.Id, new PropertyItem(retDictionary.Count + 1, propDef, changes[propDef]));
                    }
                }
                foreach (PropertyItem property in retDictionary.Values)
                {
                    // Only newly created items are appended, since the existing ones are already
                    // in the list.
                    if (!existingProperties.Contains(property))
                        existingProperties.Add(property);
                }
            }
            return existingProperties;
        }
        private List<PropertyItem> GetExistingUDPs(long iterationId)
        {
            // The user-defined property definitions come from the item revision object type
            // registered with the explorer type manager.
            ItemObjectType itemTypeObj = (ItemObjectType)ExplorerApp.Application.ExplorerTypeManager[typeof(ItemRevisionExplorerObject)];

            List<PropertyDefinition> userDefinedPropertyDefinitionsList = itemTypeObj.GetUserDefinedPropertyDefinitionList();
            List<long> fileIterIds = new List<long>(1) { iterationId };
            List<long> user_def_prop_def_ids = new List<long>(userDefinedPropertyDefinitionsList.Count);
            Dictionary<long, PropertyDefinition> _property_defs = new Dictionary<long, PropertyDefinition>();

            for (int i = 0; i < userDefinedPropertyDefinitionsList.Count; i++)
            {
                PropertyDefinition oProperyDef = userDefinedPropertyDefinitionsList[i];
                user_def_prop_def_ids.Add(oProperyDef.Id);
                _property_defs[oProperyDef.Id] = oProperyDef;
            }
            List<PropertyItem> userDefinedPropertyItemsList = new List<PropertyItem>();
            // With no user-defined definitions the service is not called and an empty list is
            // returned.
            if (fileIterIds != null && fileIterIds.Count > 0 && user_def_prop_def_ids != null && user_def_prop_def_ids.Count > 0)
                userDefinedPropertyItemsList = ItemServices.Instance.GetPropertyItems(fileIterIds, user_def_prop_def_ids);

            return userDefinedPropertyItemsList;
        }
    }
}
