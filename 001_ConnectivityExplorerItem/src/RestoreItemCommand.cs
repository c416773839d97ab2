/*
 * Restores an item revision to one of its earlier restorable revisions from the explorer.
 * OnExecute checks the selected revision out for editing, shows the restorable revisions in a
 * dialog and, on OK, has RestoreItemFiles restore the chosen revision's linked files before the
 * item service builds the restored revision from the new file iterations. An empty revision list,
 * a cancelled dialog or an exception deletes the edit iteration again. RestoreItemFiles sorts file
 * links by type, records master ids, adds associated DWF files, restores everything and maps the
 * new iterations back by master id. OnUpdate enables the command only for a single item revision
 * outside edit modes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Document;
using Connectivity.Services.Item;
using RestrictionReasonPair = Connectivity.Explorer.Framework.RestrictionsDialog.RestrictionReasonPair;
using ItemService = Connectivity.Services.Item.ItemServices;

namespace Connectivity.Explorer.Item
{
	/// <summary>
	/// Restore Item
	/// </summary>
	[AssociatedObjectType(Type = typeof(ItemRevisionExplorerObject))]
	public class RestoreItemCommand : Connectivity.Explorer.Item.ItemRevCommandBase
	{
		public RestoreItemCommand()
			: base()
		{
		}

		/// <summary>
		/// The outer try shows any exception in a message box, including one raised while the inner
		/// catch blocks delete the edit iteration.
		/// </summary>
		public override void OnExecute(ExplorerCommandContext context)
		{
			// Declared outside the inner try so both catch blocks can delete an edit iteration
			// that was created before the failure.
			Services.Item.ItemRevision itemRevInEditMode = null;
			try
			{
				ItemRevisionExplorerObject itemRevision = base.GetItemRevFromSingleSel(context, true, true);
				if (itemRevision == null)
				{
					return;
				}

				ItemDataMgr itemMgr = GetItemDataMgr();
				try
				{
					// Fetched before checkout, keyed by the selected revision's master id.
					List<ItemRevision> itemRevisions = ItemService.Instance.GetRestorableItemRevisions(itemRevision.ItemRevision.MasterID);

					//  Check out item
					itemRevInEditMode = itemMgr.EditItemRevision(itemRevision.ItemRevision);
					// A null edit iteration ends the command silently, since there is no checkout
					// to undo.
					if (itemRevInEditMode == null)
					{
						return;
					}

					// With nothing to restore, one restriction with an empty restriction text is
					// shown in item mode, and the checkout made above is then deleted.
					if (itemRevisions == null || itemRevisions.Count == 0)
					{
						string restriction = string.Empty;
						string reason = Resource.IDS_ITEM_RESTORE_RESTRICTION_NO_REVISION;
						ArrayList errorArray = new ArrayList();
						errorArray.Add(new RestrictionReasonPair(restriction, reason));
						DispalyRestrictions(errorArray, false);
						//  If the user took out the item, undo the checkout here.
						if (itemRevInEditMode != null)
						{
							GetItemDataMgr().DeleteItemIteration(itemRevInEditMode);
						}
						return;
					}

					RestoreItemForm restoreItemForm = new RestoreItemForm();
					restoreItemForm.ReleasedRevisions = itemRevisions;

					//  Set FileLinks flag
					List<ItemFileLink> fileLinks = ItemService.Instance.GetItemFileLinks(itemRevInEditMode);
					// An empty list leaves FileLinks false. A null list is treated as empty in the
					// foreach below.
					if (fileLinks == null || fileLinks.Count == 0)
					{
						restoreItemForm.FileLinks = false;
					}
					// A cloaked file link throws an ItemClientException, which the general catch
					// below handles by deleting the edit iteration.
					foreach (ItemFileLink fileLink in fileLinks ?? new List<ItemFileLink>())
					{
						if (fileLink.FileCloaked)
						{
							throw new ItemClientException(ItemClientException.ClientRestrictionCode.FILE_CLOAKED_ERROR);
						}
					}

					//  Set Title of form.
					string title = string.Format(Resource.IDS_ITEM_RESTORE_FORM_TITLE, itemRevInEditMode.ItemNumber);
					restoreItemForm.InitializeForm(title);
					// Only OK continues the restore; any other dialog result takes the else
					// branch.
					if (DialogResult.OK == restoreItemForm.ShowDialog())
					{
						ItemRevision selectedRevision = restoreItemForm.ItemRevisionSelected;
						bool restoreFileOnly = restoreItemForm.RestoreFileOnly;
						//	Get File IDs from restored revision
						long primaryId;
						bool isPrimarySubcomp;
						List<long> secondaryIds;
						List<long> standardComponentIds;
						List<long> secondarySubcompIds;
						// The out values carry the file iteration ids produced by the file
						// restore, so RestoreItem links the restored item to the new files instead
						// of those of the old revision.
						RestoreItemFiles(selectedRevision, VaultExplorerAppBase.Instance.VaultManager.Connection.SecurityContext.UserID, out primaryId, out isPrimarySubcomp, out secondaryIds, out standardComponentIds, out secondarySubcompIds);
						//	Set File IDs from restored revision
						ItemRevision restoredItemRevision = ItemService.Instance.RestoreItem(itemRevInEditMode.IterationID, selectedRevision.IterationID, primaryId, isPrimarySubcomp, secondaryIds, standardComponentIds, secondarySubcompIds, restoreFileOnly);

						// The cache is synced to the server tip in place of the restored revision.
						itemMgr.SyncToServerTip(restoredItemRevision);

						//  Notify UI client to refresh itemRevision
						context.ChangeList.OnUpdate(new ItemRevisionExplorerObject(restoredItemRevision), true);
					}
					else
					{
						// Cancelling undoes the checkout.
						itemMgr.DeleteItemIteration(itemRevInEditMode);
					}
				}
				#region Catch
				catch (DocumentException docexp)
				{
					// A DocumentException brings its own restriction list, shown in file mode with
					// the warning and listing texts.
					if (itemRevInEditMode != null)
					{
						GetItemDataMgr().DeleteItemIteration(itemRevInEditMode);
					}
					DispalyRestrictions(docexp.RestrictionList, true);
				}
				catch (System.Exception excep)
				{
					if (itemRevInEditMode != null)
					{
						GetItemDataMgr().DeleteItemIteration(itemRevInEditMode);
					}
					// Any other failure goes to the shared restriction handler with the code for
					// item edit (Restore).
					ItemRestrictionUtility.HandleException(excep, 13 /*  Item edit (Restore)*/);
				}
				#endregion  //  Catch
			}
			catch (System.Exception e)
			{
				CommonMessageBox.Show(e);
			}
		}

		/// <summary>
		/// The command stays visible, and is enabled only when EnableSingleItemRev accepts the
		/// selection and no revision edit, edit-create mode or advanced find during edit is active.
		/// </summary>
		public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
		{
			try
			{
				commandState.Visible = true;

				//  Evaluate whether single item is selected.
				bool enableCommand = EnableSingleItemRev(context.CurrentSelectionSet);

				commandState.Enabled = enableCommand &&
					!IsEditingRev(context) &&
					!IsEditCreateMode(context) &&
					!IsAdvanceFindDuringEdit(context);
			}
			catch (System.Exception e)
			{
				CommonMessageBox.Show(e);
			}
		}

		/// <summary>
		/// Retrieve all file ids.
		/// </summary>
		private void RestoreItemFiles(ItemRevision itemRev, long userId, out long primaryId, out bool isPrimarySubcomp, out List<long> secondaryIds, out List<long> standardComponentIds, out List<long> secondarySubcompIds)
		{
			// With no file links these defaults are returned as they are: primaryId 0,
			// isPrimarySubcomp false and three empty lists.
			primaryId = 0;
			isPrimarySubcomp = false;
			secondaryIds = new List<long>();
			standardComponentIds = new List<long>();
			secondarySubcompIds = new List<long>();

			//  Find file ids to restore
			List<ItemFileLink> itemFileLinks = ItemService.Instance.GetItemFileLinks(itemRev);
			if (itemFileLinks != null && itemFileLinks.Count > 0)
			{
				List<long> allIds = new List<long>();
				for (int i = 0; i < itemFileLinks.Count; i++)
				{
					//  Get all file ids and categorize them.
					ItemFileLink itemFileLink = itemFileLinks[i];
					// PRIMARY and PRIMARY_SUBCOMP both write primaryId, so the last such link in
					// the list wins, and only PRIMARY_SUBCOMP sets isPrimarySubcomp.
					if (itemFileLink.Type == ItemFileLinkType.PRIMARY)
					{
						primaryId = itemFileLink.FileIterationID;
					}
					else if (itemFileLink.Type == ItemFileLinkType.SECONDARY)
					{
						secondaryIds.Add(itemFileLink.FileIterationID);
					}
					else if (itemFileLink.Type == ItemFileLinkType.STANDARD_COMPONENT)
					{
						standardComponentIds.Add(itemFileLink.FileIterationID);
					}
					else if (itemFileLink.Type == ItemFileLinkType.PRIMARY_SUBCOMP)
					{
						primaryId = itemFileLink.FileIterationID;
						isPrimarySubcomp = true;
					}
					else if (itemFileLink.Type == ItemFileLinkType.SECONDARY_SUBCOMP)
					{
						secondarySubcompIds.Add(itemFileLink.FileIterationID);
					}
					// Standard components are left out of allIds, so their files are not restored
					// and their original iteration ids are passed to RestoreItem unchanged.
					if (itemFileLink.Type != ItemFileLinkType.STANDARD_COMPONENT)
					{
						allIds.Add(itemFileLink.FileIterationID);
					}
				}

				//	Need to add all associated dwf iterations
				//	Find file paths	
				long[] fileIds = allIds.ToArray();
				List<FilePath> filePaths;
				// When every link is a standard component, the path lookup is skipped and an empty
				// path list is used.
				if (fileIds.Length == 0)
				{
					filePaths = new List<FilePath>();
				}
				else
				{
					filePaths = DocServices.Instance.GetFilePathsByFileIds(fileIds);
				}

				List<FileVersion> attachedDWFIterations = new List<FileVersion>();
				long masterPrimaryId = 0;
				List<long> masterSecondaryIds = new List<long>();
				List<long> masterSecondarySubcompIds = new List<long>();
				for (int i = 0; i < filePaths.Count; i++)
				{
					FilePath filePath = filePaths[i];
					// Paths are matched back by version id to record master ids, because the
					// master id stays the same across the restore while the iteration id changes.
					if (filePath.File.FileVersion.VersionId == primaryId)
					{
						masterPrimaryId = filePath.File.MasterId;
					}
					else if (secondaryIds.Contains(filePath.File.FileVersion.VersionId))
					{
						masterSecondaryIds.Add(filePath.File.MasterId);
					}
					else if (secondarySubcompIds.Contains(filePath.File.FileVersion.VersionId))
					{
						masterSecondarySubcompIds.Add(filePath.File.MasterId);
					}

					//  Handle attached dwf iterations.
					FileVersion associatedDWF = Connectivity.Explorer.Document.RequestWrapper.GetAssociatedDWFFileVersionRequestWrapper(filePath.File.FileVersion);
					if (associatedDWF != null)
					{
						attachedDWFIterations.Add(associatedDWF);
					}
				}

				//	Handle attached dwf iterations
				List<FilePath> attachedDWFFilePaths = new List<FilePath>();
				if (attachedDWFIterations.Count > 0)
				{
					long[] ids = new long[attachedDWFIterations.Count];
					for (int i = 0; i < attachedDWFIterations.Count; i++)
					{
						FileVersion fileVersion = attachedDWFIterations[i];
						ids[i] = fileVersion.VersionId;
					}
					// One batched lookup fetches the paths of all associated DWF versions, which
					// are then appended to the files to restore.
					attachedDWFFilePaths = DocServices.Instance.GetFilePathsByFileIds(ids);
				}
				if (attachedDWFFilePaths.Count > 0)
				{
					foreach (FilePath filePath in attachedDWFFilePaths)
					{
						filePaths.Add(filePath);
					}
				}

				//  Restore file to latest version.
				string comment = string.Format(Resource.IDS_ITEM_RESTORE_COMMENT, itemRev.ItemNumber, itemRev.Revision);
				RestoreItemUtil util = new RestoreItemUtil();
				// The check-in comment names the restored item's number and revision, and the
				// returned list holds the new file versions.
				List<FileVersion> restoredFiles = util.Restore(filePaths, comment, userId);

				// Example: if the primary link was iteration 50 of master 7 and the restore
				// returns version 58 for master 7, primaryId becomes 58. If no primary path was
				// matched, primaryId keeps its original iteration id.
				if (masterPrimaryId > 0 && restoredFiles != null)
				{
					primaryId = GetIterationIdFromMasterId(masterPrimaryId, restoredFiles);
				}
				// The secondary and secondary-subcomponent lists are rebuilt from master ids, in
				// the order the paths came back, replacing the original iteration ids.
				secondaryIds.Clear();
				if (masterSecondaryIds.Count > 0)
				{
					for (int i = 0; i < masterSecondaryIds.Count; i++)
					{
						secondaryIds.Add(GetIterationIdFromMasterId(masterSecondaryIds[i], restoredFiles));
					}
				}
				secondarySubcompIds.Clear();
				if (masterSecondarySubcompIds.Count > 0)
				{
					for (int i = 0; i < masterSecondarySubcompIds.Count; i++)
					{
						secondarySubcompIds.Add(GetIterationIdFromMasterId(masterSecondarySubcompIds[i], restoredFiles));
					}
				}
			}
		}

		/// <summary>
		/// Returns the version id of the first file version with the given master id, or 0 when
		/// none matches.
		/// </summary>
		private long GetIterationIdFromMasterId(long masterId, List<FileVersion> fileVersions)
		{
			foreach (FileVersion fileVersion in fileVersions)
			{
				if (fileVersion.MasterId == masterId)
					return fileVersion.VersionId;
			}
			return 0;
		}

		/// <summary>
		/// Builds the restriction dialog texts: with one entry the message is formatted with its
		/// restriction, with several a plural message is used. The file flag picks the file message
		/// and adds the warning and listing texts, which stay empty in item mode.
		/// </summary>
		private void DispalyRestrictions(ArrayList errorList, bool file)
		{
			RestrictionsDialog restrictionDialog = new RestrictionsDialog(errorList);
			// The item list is shown only for more than one entry.
			restrictionDialog.ItemsDisplay = errorList.Count > 1;
			string Caption;
			string Message;
			string Extended;
			string Listing;
			if (errorList.Count == 1)
			{
				//  Set up caption and message for dialog
				Caption = Resource.IDS_ITEM_RESTORE_RESTRICTION_CAPTION;
				RestrictionsDialog.IRestrictionReasonPair restrictionReasonPair
					= errorList[0] as RestrictionsDialog.IRestrictionReasonPair;
				if (file)
				{
					Message = string.Format(Resource.IDS_ITEM_RESTORE_RESTRICTION_MESSAGE, restrictionReasonPair.Restriction);
				}
				else
				{
					Message = string.Format(Resource.IDS_ITEM_RESTORE_RESTRICTION_MESSAGE_ITEM, restrictionReasonPair.Restriction);
				}
			}
			else
			{
				Caption = Resource.IDS_ITEM_RESTORE_RESTRICTION_CAPTION;
				Message = Resource.IDS_ITEM_RESTORE_RESTRICTION_MESSAGE_PLURAL;
			}
			if (file)
			{
				Extended = Resource.IDS_ITEM_RESTORE_RESTRICTION_WARNING;
				Listing = Resource.IDS_ITEM_RESTORE_RESTRICTION_LISTING;
			}
			else
			{
				Extended = string.Empty;
				Listing = string.Empty;
			}
			restrictionDialog.SetMessagesExplicit(Caption, Message, Extended, Listing);
			restrictionDialog.ShowDetails = true;
			restrictionDialog.ShowDialog();
			// Disposed once the modal dialog has closed.
			restrictionDialog.Dispose();
		}
	}
}
