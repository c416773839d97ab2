/*
 * Turns failures and restriction results from item operations into dialogs the user sees.
 * HandleException is the usual entry point: an ItemClientException becomes a CommonErrorForm built
 * by GenerateErrorForm, an exception with no parsed restrictions goes to CommonMessageBox, and any
 * other exception goes to a RestrictionsDialog. GenerateRestrictionForm builds that dialog in two
 * steps. First, GetRestrictionReasonPairs turns each RestrictionObject into a restriction text and
 * a reason text through a switch on its code, merging reasons that share a restriction text. Then
 * SetMessagesByOperation picks the title, info and heading texts from the operation code.
 * CheckItemRestriction works in the other direction, building on the client a change-order
 * restriction that the same translation can later render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Connectivity.Application.VaultBase;
using Connectivity.Common;
using Connectivity.Explorer.Document;
using Connectivity.Explorer.Framework;
using Connectivity.Services.Item;
using Connectivity.Services.ChangeOrder;
using Autodesk.Connectivity.WebServices; 
namespace Connectivity.Explorer.Item
{
    /// <summary>
    /// Has no fields of its own; every member is static, so callers use it through the type name
    /// and nothing is kept between calls.
    /// </summary>
    public class ItemRestrictionUtility
    {        
        /// <summary>
        /// An instance carries no state, since all members are static.
        /// </summary>
        public ItemRestrictionUtility()
        {     
        }

        /// <summary>
        /// Lets callers pass an operation code for an edit check; because its value is the EditItem
        /// operation, SetMessagesByOperation gives it the edit-item title and texts.
        /// </summary>
        public static class LifeCycleTransitionChangeRestriction { public const long CheckRestrictedTransitionForEdit = (long)ProductOperations.EditItem; }

        /// <summary>
        /// Parses the restrictions before testing the exception type, but an ItemClientException
        /// takes precedence even when restrictions were found: it gets the error form and not the
        /// restriction dialog. opCode is passed on to the form builders, where it selects the
        /// dialog texts.
        /// </summary>
        public static void HandleException(Exception ex,long opCode)
        {
            // The result is read with Count below, so the parser is relied on to return a list,
            // possibly empty, rather than null.
            IList<RestrictionObject> restrictions = Connectivity.Common.ExceptionParser.Instance.GetRestrictions(ex);
            if (ex is ItemClientException)
            {
                CommonErrorForm errorform=GenerateErrorForm((ItemClientException)ex, opCode);
                // ShowDialog blocks until the user closes the form, and the method then returns at
                // once.
                errorform.ShowDialog();
                return;
            }
            // Without any parsed restriction there is nothing to list, so the exception is shown
            // as a plain message.
            if (restrictions.Count == 0)
            {
                //Simply Show Error, no restriction is found here
              CommonMessageBox.Show(ex);
                return;
            }
            
            // Both flags are true here, so the list is shown and details open on load; the count
            // check above means GenerateRestrictionForm cannot return null at this point.
            RestrictionsDialog dlg = GenerateRestrictionForm(restrictions, opCode, true, true);
            dlg.ShowDialog();         
        }

        /// <summary>
        /// Only the exception's code selects the texts; codes other than the two handled keep the
        /// unknown-error caption and reason with an OK button. The form is returned unshown, so the
        /// caller decides when to display it.
        /// </summary>
        public static CommonErrorForm GenerateErrorForm(ItemClientException ex, long opCode)
        {
            ItemClientException.ClientRestrictionCode code = ex.Code;
            // initialize to unknown error
            string errorCaption = Resource.IDS_ERR_UNKNOWN;
            string errorMessage = Resource.IDS_PR_UNKNOWN_REASON;
            ButtonType buttonType = ButtonType.OKonly;
            // For example, FILE_CLOAKED_ERROR yields the cloaked title and reason with
            // ButtonType.Abort, while GENERIC_CLIENT_ERROR keeps OKonly but uses the promote
            // restrictions title.
            switch (code)
            { 
                case ItemClientException.ClientRestrictionCode.GENERIC_CLIENT_ERROR:
                    {
                        errorCaption = Resource.IDS_PROMOTE_RESTRICTIONS_DIALOG_TITLE;
                        errorMessage = Resource.IDS_PR_UNKNOWN_REASON;
                        break;
                    }

                case ItemClientException.ClientRestrictionCode.FILE_CLOAKED_ERROR:
                    {
                        errorCaption = Resource.IDS_FILE_CLOAKED_DIALOG_TITLE;
                        errorMessage = Resource.IDS_FILE_CLOAKED_DIALOG_REASON;
                        buttonType = ButtonType.Abort;
                        break;
                    }
            }

            CommonErrorForm errorlog = new CommonErrorForm();
            errorlog.Text = errorCaption;
            errorlog.ErrorMessage = errorMessage;
            // No extended text is set for either code, so only the main message is shown.
            errorlog.ErrorExtendedMessage = string.Empty;
            errorlog.ButtonType = buttonType;
            // The position is taken from the current cursor position, converted through the form's
            // PointToClient.
            errorlog.Location = errorlog.PointToClient(Cursor.Position);
            return errorlog;
        }

        /// <summary>
        /// Returns null for a null or empty list, so callers other than HandleException must check
        /// the result before showing it. The dialog is built but not shown; forceDisplay and
        /// showDetailsOnLoad are copied to ItemsDisplay and ShowDetails.
        /// </summary>
        public static RestrictionsDialog GenerateRestrictionForm(IList<RestrictionObject> restrictions, long opCode,bool forceDisplay, bool showDetailsOnLoad)
        {
            if (restrictions == null)
                return null;
            if (restrictions.Count == 0)
                return null;

            // Merging happens before the dialog exists, so the dialog receives one entry per
            // distinct restriction text.
            ArrayList _RestrictionReasonPairs = GetRestrictionReasonPairs(restrictions);
            RestrictionsDialog dlg = new RestrictionsDialog(_RestrictionReasonPairs);
            dlg.ItemsDisplay = forceDisplay;
            dlg.ShowDetails = showDetailsOnLoad;
            // Messages are set after the flags; for DeleteItem this call may also turn on
            // HasOverride.
            SetMessagesByOperation(dlg, opCode);

            return dlg;
        }
 
        /// <summary>
        /// Returns an empty list, never null, when restrictions is null. Entries are keyed by
        /// restriction text, so two restriction objects that produce the same text merge into one
        /// pair whose reasons are joined by a blank line. A new reason equal to one of the stored
        /// pieces is not added again.
        /// </summary>
        public static ArrayList GetRestrictionReasonPairs(IList<RestrictionObject> restrictions)
        {
            ArrayList _RestrictionReasonPairs = new ArrayList();
            if (restrictions == null)
                return _RestrictionReasonPairs;
            bool isExist = false;
            string restriction;
            string resaon = null;
            
            // Keys are restriction texts; values are the accumulated reason text for that
            // restriction.
            Dictionary<string, string> pairs = new Dictionary<string, string>();
            string existResaon;
            
            string[] splitReason;

            // Refreshed once before the loop rather than per restriction; several cases below look
            // up state names through ItemUI.
            ItemUI.RefreshLifeCycleCache();
                                                
            foreach (RestrictionObject res in restrictions)
            {
                isExist = false;
                // Each restriction object is translated into display texts first. Merging works on
                // those texts, not on codes, so different codes that produce the same restriction
                // text share one entry.
                GenerateRestrictionAndReason(res, out restriction, out resaon);

                if (pairs.ContainsKey(restriction))
                {
                    existResaon = pairs[restriction];
                    // The old entry is removed so the Add below can re-add the key; Dictionary.Add
                    // throws on a key that already exists.
                    pairs.Remove(restriction);

                    // Stored reasons are joined with Environment.NewLine, which on Windows is
                    // "\r\n", so splitting on '\n' leaves a "\r" at the end of every piece but the
                    // last.
                    splitReason = existResaon.Split('\n');
                    foreach (string reason in splitReason)
                    {
                        // Worked example: after reasons R1 then R2 the stored text is
                        // "R1\r\n\r\nR2", which splits into "R1\r", "\r" and "R2". A new reason
                        // equal to "R2" matches the last piece exactly, so the stored text is kept
                        // unchanged.
                        if (resaon.Equals(reason) || resaon.Equals(reason + "\r"))
                        {
                            isExist = true;
                            break;
                        }
                    }

                    // On a match the stored text is kept as it is; otherwise the new reason is
                    // appended after one empty line, so "R1" plus "R2" gives "R1\r\n\r\nR2".
                    if (isExist)
                        resaon = existResaon;
                    else
                        resaon = existResaon + System.Environment.NewLine + System.Environment.NewLine + resaon;

                     
                }
                // Runs for new and existing keys alike: a new key gets its single reason and an
                // existing one gets the merged text.
                pairs.Add(restriction, resaon);
            }

            // The pairs are copied out in the dictionary's enumeration order, which Dictionary
            // does not promise to be insertion order.
            foreach (KeyValuePair<string, string> entry in pairs)
            {
                _RestrictionReasonPairs.Add(new RestrictionsDialog.RestrictionReasonPair((string)entry.Key, (string)entry.Value));    
            }

            return _RestrictionReasonPairs;
        }
          
        /// <summary>
        /// Maps one restriction object to a restriction text, usually built from an item, file or
        /// format template, and a reason text, based on its numeric code. Which Params slot is read
        /// depends on the code. Codes with no case get the unknown restriction and reason texts.
        /// </summary>
        private static void GenerateRestrictionAndReason(RestrictionObject res,  out string restrictionRef, out string reasonRef)
        {
            string restriction = null;
            string reason = null;

            // The code is cast to int and then to the enum, so any value reaches the switch;
            // values that match no case fall to default.
            switch ((ProductRestrictionCodes)(int)res.Code)
            {
                case ProductRestrictionCodes.FileCheckedOut:                    
                    restriction = Resource.IDS_PR_FILE;
                    // Most cases follow this pattern: a resource template filled with Params[0],
                    // paired with a fixed reason text.
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_CHECKED_OUT;
                    break;

                case ProductRestrictionCodes.FileOldVersion:
                    restriction = Resource.IDS_PR_FILE;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_OLD_VERSION;
                    break;

                case ProductRestrictionCodes.ItemChildPreventsState:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_CHILD_STATE;
                    break;

                case ProductRestrictionCodes.ItemChangeOrderLinkPreventsDeletion:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_CO_PREVENTS_DELETE;
                    break;

                case ProductRestrictionCodes.ItemInvalidStateTransition:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_INVALID_TRANSITION;
                    break;

                case ProductRestrictionCodes.ItemInvalidUnitOfMeasure:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_UNIT_INVALID;
                    break;

                case ProductRestrictionCodes.ItemLinkPreventsDeletion:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_LINK_PREVENTS;
                    // Unlike the plain cases, this reason is itself a template and takes
                    // Params[2].
                    reason = string.Format(reason, res.Params[2]);
                    break;

                case ProductRestrictionCodes.ItemLocked:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_ITEM_LOCKED;
                    reason = string.Format(reason, res.Params[2]);
                    break;

                case ProductRestrictionCodes.ItemParentPreventsState:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_PARENT_STATE;
                    break;

                case ProductRestrictionCodes.ItemPartOfOngoingPromoteOrUpdate:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_PROMOTE_OR_UPDATE;
                    reason = string.Format(reason, res.Params[2]);
                    break;

                case ProductRestrictionCodes.ItemPreviouslyReleased:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_PREV_RELEASED;
                    break;

                // The revision-format cases read no parameters; both restriction and reason are
                // fixed texts.
                case ProductRestrictionCodes.ItemRevisionFormatAlreadyInUse:
                    restriction = Resource.IDS_PR_FORMAT;
                    reason = Resource.IDS_PR_REV_FORMAT_IN_USE;
                    break;

                case ProductRestrictionCodes.ItemRevisionFormatCurrentAndNewTheSame:
                    restriction = Resource.IDS_PR_FORMAT;
                    reason = Resource.IDS_PR_REV_FORMAT_SAME;
                    break;

                case ProductRestrictionCodes.ItemRevisionFormatDoesNotExist:
                    restriction = Resource.IDS_PR_FORMAT;
                    reason = Resource.IDS_PR_REV_FORMAT_NON_EXISTENT;
                    break;

                case ProductRestrictionCodes.ItemStateCantBeObsolete:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    // The obsolete state's display name is looked up through ItemUI rather than
                    // taken from the restriction's parameters.
                    string obsoleteStateName = ItemUI.ItemStateName(ItemUI.LifeCycleDef_Obsolete_StateId);
                    reason = string.Format(Resource.IDS_PR_ITEM_STATE_IN_OBSOLETE, obsoleteStateName);
                    break;

                case ProductRestrictionCodes.ItemStateMustBeObsolete:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    obsoleteStateName = ItemUI.ItemStateName(ItemUI.LifeCycleDef_Obsolete_StateId);
                    // This reason takes two values: the obsolete state name as {0} and Params[3]
                    // as {1}.
                    reason = string.Format(Resource.IDS_PR_ITEM_STATE_MUST_OBSOLETE, obsoleteStateName, res.Params[3]);
                    break;

                case ProductRestrictionCodes.ItemStateMustBeWIP:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    string wipStateName =  ItemUI.ItemStateName(ItemUI.LifeCycleDef_WIP_StateId);
                    reason = string.Format(Resource.IDS_ITEM_PR_STATE_WIP, wipStateName,res.Params[3]);
                    break;

                case ProductRestrictionCodes.ItemControlledByChangeOrder:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    // Reads Params[1]. CheckItemRestriction builds this code with the item number
                    // at index 0 and the change order number at index 1, which match these two
                    // reads.
                    reason = string.Format(Resource.IDS_PR_ITEM_CONTROLLED_BY_CO, res.Params[1]);
                    break;

                case ProductRestrictionCodes.ItemNoItemToReplaceAfterExpiration:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_NO_ITEM_REPLACEMENT;
                    break;

                case ProductRestrictionCodes.ItemNotRestorable:
                    restriction = Resource.IDS_ITEM_RESTORE_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_ITEM_NOT_RESTORABLE;
                    break;

                case ProductRestrictionCodes.ItemEquivalencyConflict:
                    restriction = Resource.IDS_ITEM_RESTORE_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_ITEM_EQUIVALENCY_CONFLICT;
                    break;

                case ProductRestrictionCodes.ItemDestinationWasSource:

                    // Here the parameter itself, converted with ToString, is the restriction text,
                    // with no template around it.
                    restriction = res.Params[0].ToString();
                    reason = Resource.IDS_ITEM_REPLACEMENT_ERROR_INFO;
                    break;

                case ProductRestrictionCodes.ItemBOMLinkCircularReference:

                    // Uses Params[1], not Params[0], as the restriction text; the reason text is
                    // the same one ItemCircularDependency uses.
                    restriction = res.Params[1].ToString();
                    reason = Resource.IDS_ITEMCIRCULARDEPENDENCY_RESTRICTION_INFO;
                    break;

                case ProductRestrictionCodes.ItemPromoteOfPhantomOrReference:

                    restriction = Resource.IDS_PR_FILE;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_PROMOTE_PHANTOM_OR_REF;
                    break;

                case ProductRestrictionCodes.ItemEffectivityStartMustBeImmediateOrFuture:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_PR_EFFECTIVITY_START;
                    break;

                case ProductRestrictionCodes.FileLinkedWithItemCantBeDatach:
                    restriction = Resource.IDS_PR_FILE;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_FILEDETACH_ITEMLINK_PREVENTS;
                    break;

                case ProductRestrictionCodes.ItemNoStateToRollbackTo:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_NO_STATE_TO_ROLLBACK_TO;
                    break;

                case ProductRestrictionCodes.ItemNoRollbackBecauseOfAssociatedCO:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_CLOSED_CANCELED_CHANGEORDER_RESTRICTION_INFO;
                    break;

                case ProductRestrictionCodes.ItemNoRollbackBeforeCO:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_NO_ROLLBACK_BEFORE_CO;
                    break;

                case ProductRestrictionCodes.ItemCantPromoteConfigurationFactory:
                    restriction = Resource.IDS_PR_FILE;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_ITEMCANTPROMOTECONFIGURATIONFACTORY_RESTRICTION_INFO;
                    break;

                case ProductRestrictionCodes.ItemIsObsolete:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    obsoleteStateName = ItemUI.ItemStateName(ItemUI.LifeCycleDef_Obsolete_StateId);
                    reason = string.Format(Resource.IDS_ITEMSTATUEINOBSOLETE_RESTRICTION_INFO, obsoleteStateName);
                    break;

                case ProductRestrictionCodes.BOMCompareCircularDependency:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_BOM_COMPARE_CIRCULAR;
                    // The two parameters are passed in reverse order, so the template's {0}
                    // receives Params[1] and {1} receives Params[0].
                    reason = string.Format(reason, res.Params[1], res.Params[0]);
                    break;
                    
                case ProductRestrictionCodes.ItemEffectivityStartOfChildGreaterThanParent:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_CHILD_EFF_GREATER_THAN_PARENT;
                    // Params[0] is used twice here, once in the restriction and again as the
                    // reason's {0}, with Params[2] as {1}.
                    reason = string.Format(reason, res.Params[0], res.Params[2]);
                    break;

                case ProductRestrictionCodes.ItemCantPromoteDesignDocument:
                    // The restriction uses the IDS_BLANK template with Params[0]; what appears
                    // depends on that resource's placeholders.
                    restriction = Resource.IDS_BLANK;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_CANT_PROMOTE_DESIGN_DOCUMENT;
                    break;

                    case ProductRestrictionCodes.ItemNotEditable:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                       reason = Resource.IDS_ITEM_NOT_EDITABLE;
                    break;

                case ProductRestrictionCodes.ItemStandardComponentsMustHaveEquivalenceValue:
                    restriction = Resource.IDS_PR_COMPONENT;
                    // This case reads Params[2] for the restriction, not Params[0].
                    restriction = string.Format(restriction, res.Params[2]);
                    reason = Resource.IDS_STANDARD_COMPONENT_EQUIVALENCE_VALUE;
                    break;
                    
                case ProductRestrictionCodes.ItemWasDeleted :
                    // Gives the same result as the two-step template pattern above, written as one
                    // call.
                    restriction = string.Format(Resource.IDS_PR_ITEM, res.Params[0]);
                    reason = Resource.IDS_REPLACEDITEM_NOTEXISTS;
                    break;
                case ProductRestrictionCodes.DuplicateItemNumber:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_EDITITEMNUMBERFORM_ITEMNUMBEREXIST_MESSAGE_INFO;
                    break;

                case ProductRestrictionCodes.AutoFieldNumberUsedUp:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_EDITITEMNUMBERFORM_RANGEUSEDUP_MESSAGE_INFO;
                    break;

                case ProductRestrictionCodes.BadNumberingSchemeId:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_EDITITEMNUMBERFORM_SCHEMENOTSUPPORT_MESSAGE_INFO;
                    break;

                case ProductRestrictionCodes.NumberingSchemeNotActive:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_EDITITEMNUMBERFORM_SCHEMENOTACTIVE_MESSAGE_INFO;
                    break;

                case ProductRestrictionCodes.ItemRootItemRevisionCantBeInsertedToBom:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_ROOTITEMREVISION_NOT_INSERT;
                    break;

                case ProductRestrictionCodes.ItemRootParentCantBeInsertedToBom:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_ROOTPARENT_NOT_INSERT;
                    break;

                case ProductRestrictionCodes.ItemRootDirectChildCantBeInsertedToBom:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_ROOT_DIRECTCHILD_NOT_INSERT;
                    break;

                case ProductRestrictionCodes.ItemExistingPropertyCantBeAdded:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_ADD_EXISTING_PROPERTY_WARNING_MSG;
                    break;

                case ProductRestrictionCodes.ItemCircularDependency:
                    restriction = res.Params[0].ToString();
                    reason = Resource.IDS_ITEMCIRCULARDEPENDENCY_RESTRICTION_INFO;
                    break;

                case ProductRestrictionCodes.ItemOpenForEditting:
                    restriction = res.Params[0].ToString();
                    reason = Resource.IDS_ITEMWASOPEN_RESTRICTION_INFO;
                    break;

                case ProductRestrictionCodes.ItemStateInObsolete:
                    restriction = res.Params[0].ToString();
                    // Looks up the obsolete state name again; this case and ItemIsObsolete use the
                    // same reason template.
                    string item_state_name = ItemUI.ItemStateName(ItemUI.LifeCycleDef_Obsolete_StateId);
                    reason = string.Format(Resource.IDS_ITEMSTATUEINOBSOLETE_RESTRICTION_INFO, item_state_name);
                    break;

                case ProductRestrictionCodes.LifecyleControlledByCO:
                    restriction = Resource.IDS_PR_ITEM;
                    restriction = string.Format(restriction, res.Params[0]);
                    reason = Resource.IDS_LIFECYCLE_CO_CONTROLLED;
                    break;

                case ProductRestrictionCodes.RevisionNumberUsedUp:
                    restriction = string.Format(Resource.IDS_PR_ITEM, res.Params[0]);
                    reason = Resource.IDS_RevisionNumberUsedUp;
                    break;
                case ProductRestrictionCodes.ProjectLinkDeleteRestriction:
                    restriction = string.Format(Resource.IDS_PR_ITEM, res.Params[0]);
                    // The reason template here takes Params[2].
                    reason = string.Format(Resource.deleteItemHasLinkRestriction,res.Params[2]);
                    break;

                case ProductRestrictionCodes.CustomRestriction:
                    // Both texts come straight from the first two parameters, so whoever builds
                    // the restriction supplies the restriction and the reason text.
                    restriction = (string)res.Params[0];
                    reason = (string)res.Params[1];
                    break;

                default:
                    // Codes that match no case still produce a pair, so an unfamiliar restriction
                    // shows as an unknown entry instead of being dropped.
                    restriction = Resource.IDS_PR_UNKNOWN_RESTRICTION;
                    reason = Resource.IDS_PR_UNKNOWN_REASON;
                    break;
            }

            // Both outputs are assigned only here, after the switch, so each case just sets the
            // locals.
            restrictionRef = restriction;
            reasonRef = reason;
        }


          /// <summary>
          /// Chooses the dialog's title, info text, listing heading and override texts from the
          /// operation code, then hands all six to the dialog in one call. The override checkbox
          /// and question stay empty for every operation except DeleteItem when the user passes the
          /// permission check.
          /// </summary>
          private static void SetMessagesByOperation(RestrictionsDialog resForm, long opCode)
        {

            string messageTitle = null;
            string messageInfo = null;
            string overrideButtonTip = null;
            string ListingHeading = null;
            // Unlike the other texts, these start empty rather than null, and only the DeleteItem
            // branch changes them.
            string overrideCheckbox = string.Empty;
            string overrideQuestion = string.Empty;       

            // The long code is cast to ProductOperations, so a code with no case, including one
            // outside the enum, gets the general texts from default.
            switch ((ProductOperations)opCode)
            {
                case ProductOperations.ChangeItemNumber:
                    messageTitle = Resource.IDS_CHANGE_NUMBER_RESTRICTION_TITLE;
                    messageInfo = Resource.IDS_CHANGE_NUMBER_RESTRICTION_INFO;
                    // overrideButtonTip is set to the empty string in every branch.
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_BULK_RESTRICTION_LISTING;
                    break;
                case ProductOperations.ChangeItemRevisionNumber:
                    messageTitle = Resource.IDS_CHANGE_REVISION_NUMBER_RESTRICTION_TITLE;
                    messageInfo = Resource.IDS_CHANGE_REVISION_NUMBER_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_BULK_RESTRICTION_LISTING;
                    break;
                case ProductOperations.DeleteItem:
                    messageTitle = Resource.IDS_DELETE_RESTRICTIONS_DIALOG_TITLE;
                    messageInfo = Resource.IDS_DELETE_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_UPDATE_ITEM_LIST;

                    // The check passes the current connection's user ID and a fixed code to
                    // DeleteUtil.IsUserAllowed. If it fails, the dialog gets no override texts and
                    // HasOverride is left as the dialog set it.
                    if (DeleteUtil.IsUserAllowed(VaultExplorerAppBase.Instance.VaultManager.Connection.SecurityContext.UserID, 223L))
                    {
                        overrideCheckbox = Resource.IDS_DELETE_OVERRIDE_TEXT;
                        overrideQuestion = Resource.IDS_DELETE_OVERRIDE_QUESTION;
                        // HasOverride is set here, before SetMessagesExplicitWithOverride runs at
                        // the end.
                        resForm.HasOverride = true;
                    }
                    break;
                case ProductOperations.EditItem:
                    messageTitle = Resource.IDS_EDIT_ITEM_RESTRICTION_TITLE;
                    messageInfo = Resource.IDS_EDIT_ITEM_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_BULK_RESTRICTION_LISTING;
                    break;
                case ProductOperations.UpdateItem:
                    messageTitle = Resource.IDS_UPDATE_RESTRICTIONS_DIALOG_TITLE;
                    messageInfo = Resource.IDS_UPDATE_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_UPDATE_ITEM_LIST;
                    break;
                case ProductOperations.PromoteItem:
                    messageTitle = Resource.IDS_PROMOTE_RESTRICTIONS_DIALOG_TITLE;
                    messageInfo = Resource.IDS_PROMOTE_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_PROMOTE_FILE_LIST;
                    break;
                case ProductOperations.DeletePropertyDefinition:
                    messageTitle = Resource.IDS_GLOBALPROPERTYDIALOG_DELETE_RESTRICTION_TITLE;
                    messageInfo = Resource.IDS_GLOBALPROPERTYDIALOG_DELETE_RESTRICTION_TEXT;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GLOBALPROPERTYDIALOG_RESTRICTION_WARNING_TITLE;
                    break;
                case ProductOperations.AddPropertyDefinition:
                    messageTitle = Resource.IDS_GLOBALPROPERTYDIALOG_ADD_RESTRICTION_TITLE;
                    messageInfo = Resource.IDS_ADD_EXISTING_PROPERTY_WARNING_MSG;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GLOBALPROPERTYDIALOG_RESTRICTION_WARNING_TITLE;
                    break;
                case ProductOperations.MapPropertyDefinition:
                    messageTitle = Resource.IDS_MAPFROMCADDIALOG_RESTRICITON_TITLE;
                    messageInfo = Resource.IDS_MAPFROMCADDIALOG_RESTRICITON_TEXT;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_MAPFROMCADDIALOG_RESTRICITON_WARNING_TITLE;
                    break;
                case ProductOperations.UpdateItemType:
                    messageTitle = Resource.IDS_MAPTOITEMTYPEDIALOG_RESTRICITON_TITLE;
                    messageInfo = Resource.IDS_MAPTOITEMTYPEDIALOG_RESTRICITON_TEXT;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_MAPTOITEMTYPEDIALOG_RESTRICITON_TEXT;
                    break;
                // Bulk lifecycle changes share the bulk restriction texts; WarnLifeCycle below
                // uses the warning set instead.
                case ProductOperations.ChangeItemLifeCycle:
                    messageTitle = Resource.IDS_BULK_RESTRICTION_TITLE;
                    messageInfo = Resource.IDS_BULK_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_BULK_RESTRICTION_LISTING;
                    break;
                case ProductOperations.WarnLifeCycle:
                    messageTitle = Resource.IDS_BULK_WARNING_TITLE;
                    messageInfo = Resource.IDS_BULK_WARNING_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_BULK_WARNING_LISTING;
                    break;
                // Several operations reuse IDS_EDIT_CHANGEORDER_RESTRICTION_INFO as their info
                // text, as default does.
                case ProductOperations.CreateChangeOrder:
                    messageTitle = Resource.IDS_ADD_ITEM_TITLE;
                    messageInfo = Resource.IDS_EDIT_CHANGEORDER_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GENERAL_OP_LIST;
                    break;
                case ProductOperations.InsertBoms:
                    messageTitle = Resource.IDS_ADD_ITEM_TITLE;
                    messageInfo = Resource.IDS_EDIT_ITEM_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GENERAL_OP_LIST;
                    break;
                case ProductOperations.RestoreItem:
                    messageTitle = Resource.IDS_ITEM_RESTORE_RESTRICTION_CAPTION;
                    messageInfo = Resource.IDS_RESTORE_ITEM_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GENERAL_OP_LIST;
                    break;
                case ProductOperations.EditEffectivity:
                    messageTitle = Resource.IDS_EDIT_EFFECTIVITY_RESTRICTION_TITLE;
                    messageInfo = Resource.IDS_EDIT_EFFECTIVITY_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_EDIT_EFFECTIVITY_RESTRICTION_LISTING;
                    break;
                case ProductOperations.DetachFiles:
                    messageTitle = Resource.IDS_DETACH_FILE_TITLE;
                    messageInfo = Resource.IDS_EDIT_CHANGEORDER_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GENERAL_OP_LIST;
                    break;
                case ProductOperations.RollbackItem:
                    messageTitle = Resource.IDS_ROLLBACK_ITEM_TITLE;
                    messageInfo = Resource.IDS_EDIT_CHANGEORDER_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GENERAL_OP_LIST;
                    break;
                case ProductOperations.AttachItem:
                    messageTitle = Resource.IDS_ATTACH_ITEM_RESTRICTION_TITLE;
                    messageInfo = Resource.IDS_EDIT_ITEM_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_BULK_RESTRICTION_LISTING;
                    break;
                case ProductOperations.SelectReplacementItem:
                    messageTitle = Resource.IDS_SELECT_REPLACEMENTITEM_TITLE;
                    messageInfo = Resource.IDS_REPLACE_ITEM_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GENERAL_OP_LIST;
                    break;
 
                case ProductOperations.BOMCompare:
                    messageTitle = Resource.BOM_COMPARE_RESTRICTION_TITLE;
                    messageInfo = Resource.BOM_COMPARE_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_ITEM_OP_LIST;
                    break;
                case ProductOperations.AddOrRemoveProperty:
                    messageTitle = Resource.ITEM_ADD_REMOVE_PROP_RESTRICTION__TITLE;
                    messageInfo = Resource.ITEM_ADD_REMOVE_PROP_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_BULK_RESTRICTION_LISTING;
                    break;
                // Any operation code without its own case shows the general operation title and
                // list heading.
                default:
                    messageTitle = Resource.IDS_GENERAL_OP_TITLE;
                    messageInfo = Resource.IDS_EDIT_CHANGEORDER_RESTRICTION_INFO;
                    overrideButtonTip = string.Empty;
                    ListingHeading = Resource.IDS_GENERAL_OP_LIST;
                    break;
            }
            // All six texts are passed even when the override ones are empty.
            resForm.SetMessagesExplicitWithOverride(
                    messageTitle,
                    messageInfo,
                    overrideButtonTip,
                    ListingHeading,
                    overrideCheckbox,
                    overrideQuestion);
        }


        /// <summary>
        /// Returns the name of the first lifecycle definition whose Id equals id, or an empty
        /// string when none matches or when loading the definitions throws.
        /// </summary>
        static private string GetLifecycleFromID(long id)
        {
            string lifecycleName = string.Empty;

            // GetItemDataMgr never returns null, so dm is used without a check.
            ItemDataMgr dm = GetItemDataMgr();
            List<LifeCycleDefinition> lifeCycles = null;
            try
            {
                lifeCycles = dm.GetLifeCycleDefinitions();
            }
            catch 
            {
                // Any failure while loading is swallowed and reported as the empty name.
                return lifecycleName;
            }

            foreach (LifeCycleDefinition lc in lifeCycles)
            {
                if (lc.Id == id)
                {
                    lifecycleName = lc.Name;
                    break;
                }
            }

            return lifecycleName;
        }

        /// <summary>
        /// Prefers the ItemDataMgr held by the explorer's current view and falls back to a new
        /// instance when the view has none or reading it fails.
        /// </summary>
        static private ItemDataMgr GetItemDataMgr()
        {
             ItemDataMgr dm = null;
             try
             {
                 // ViewControl is cast with as; if it is not an IExplorerDataProvider, the next
                 // line throws a NullReferenceException, which the catch below absorbs.
                 IExplorerDataProvider dataProvider = ExplorerApp.Application.ExplorerForm.ViewControl as IExplorerDataProvider;
                 IExplorerDataModel model = dataProvider.DataModel(typeof(ItemDataMgr));
                 // The model is kept only if it really is an ItemDataMgr; otherwise dm stays null.
                 if (model != null)
                     dm = model as ItemDataMgr;
             }
             catch
             {
                 dm = null;
             }

             finally
             {
                 // The finally block runs after both the normal path and the catch, so the
                 // returned manager is never null.
                 if (dm == null)
                     dm = new ItemDataMgr();
             }
             return dm;
        }

        /// <summary>
        /// Restriction check for Edit Item
        /// Item cannot be edited if the item is under a change order
        /// </summary>
        public static Connectivity.Common.RestrictionObject CheckItemRestriction(Connectivity.Services.Item.ItemRevision itemRev)
        {
            RestrictionObject restriction = null;
            // Item revisions not controlled by a change order get null, meaning no restriction.
            if (itemRev.ControlledByChangeOrder)
            {
                // Change order links are looked up by the item's master ID rather than by this
                // revision.
                List<Connectivity.Services.ChangeOrder.ChangeOrderItemRevision> list = COServices.Instance.GetChangeOrderItemRevisionsByItemId(itemRev.MasterID);
                // Stays empty when the list is null or every linked change order is cancelled or
                // closed; the restriction is still created in that case, with an empty number.
                string coNumber = string.Empty;
                if (list != null)
                {
                    foreach (Connectivity.Services.ChangeOrder.ChangeOrderItemRevision item in list)
                    {
                        // State names are compared as exact literals, and the first change order
                        // in any other state supplies the number.
                        if (item.ChangeOrder.StateName != "Cancelled" && item.ChangeOrder.StateName != "Closed")
                        {
                            coNumber = item.ChangeOrder.Number;
                            break;
                        }
                    }
                }
                // Parameter order matters: the ItemControlledByChangeOrder case in
                // GenerateRestrictionAndReason reads Params[0] as the item and Params[1] as the
                // change order number.
                ArrayList parms = new ArrayList();
                parms.Add(itemRev.ItemNumber);
                parms.Add(coNumber);
                restriction = new RestrictionObject((long)ProductRestrictionCodes.ItemControlledByChangeOrder, parms);
            }
            return restriction;
        }
    }
}
