/*
 * A command on item revisions that edits the effectivity start and end dates of one or more
 * selected revisions. OnUpdate enables it only when every selected revision has lifecycle ID 2, is
 * not controlled by a change order and is the latest version. OnExecute gets editable revisions,
 * fills unset dates and shows SetEffectivityDialog. On OK, it sends the dates in parallel lists to
 * UpdateItemEffectivities and reports each returned revision to the change list. On cancel, it
 * deletes the item iterations. On error, it clears pending updates, deletes the iterations unless
 * a revision is being edited, and passes the exception to ItemRestrictionUtility.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Connectivity.Application.Explorer;
using Connectivity.Common;
using Connectivity.Explorer.Framework;
using Connectivity.Request.Common;
using Connectivity.Request.Foundation;
using Connectivity.Services.Item;

namespace Connectivity.Explorer.Item
{
	[AssociatedObjectType(Type = typeof(ItemRevisionExplorerObject))]
	public class EditEffectivityCommand : ItemRevCommandBase
	{
		#region Constructors

		public EditEffectivityCommand() {}

		#endregion Constructors

		#region Methods

		#region Public Override Methods

		#region OnExecute Method

		public override void OnExecute(Connectivity.Explorer.Framework.ExplorerCommandContext context)
		{
			#region UI Code

			List<ItemRevision> itemRevs = null;
			try
			{
				// Context validation
				var itemExpObjs = GetItemRevsFromMultiSel(context, true, true);
				if (itemExpObjs == null || itemExpObjs.Count < 1)
				{
					return;
				}

				// Note: Don't block Edit/Create form
				itemRevs = this.GetEditableItemRevsForLifecycle(context, itemExpObjs);
				if (itemRevs == null || itemRevs.Count < 1)
				{
					return;
				}

				// Dates are normalised before the dialog opens: a start date on
				// DateTime.MinValue's day becomes the current time, so an unset start defaults to
				// now.
				foreach (ItemRevision workupdate in itemRevs)
				{
					if (workupdate != null)
					{
						if (workupdate.EffectStartDate.Date == DateTime.MinValue.Date)
						{
							workupdate.EffectStartDate = DateTime.Now;
						}
						// An end date on that day is reset to exactly DateTime.MinValue, which
						// drops any time part, so the dialog always receives the same value for an
						// unset end.
						if (workupdate.EffectEndDate.Date == DateTime.MinValue.Date)
						{
							workupdate.EffectEndDate = DateTime.MinValue;
						}
					}
				}

				SetEffectivityController controller = new SetEffectivityController(itemRevs);
				SetEffectivityDialog dialog = new SetEffectivityDialog(controller);
				if (DialogResult.OK == dialog.ShowDialog())
				{
					// The three lists are filled in the same loop, so index i in each list refers
					// to the same revision.
					List<long> revIds = new List<long>(itemRevs.Count);
					List<DateTime> effectStartDates = new List<DateTime>(itemRevs.Count);
					List<DateTime> effectEndDates = new List<DateTime>(itemRevs.Count);
					foreach (var prop in itemRevs)
					{
						revIds.Add(prop.RevisionID);
						effectStartDates.Add(prop.EffectStartDate);
						effectEndDates.Add(prop.EffectEndDate);
					}
					List<ItemRevision> updatedItemRevs = ItemDataMgr.Instance.UpdateItemEffectivities(
							revIds, effectStartDates, effectEndDates, true);

					foreach(ItemRevision updatedItemRev in updatedItemRevs)
					{
						context.ChangeList.OnUpdate(new ItemRevisionExplorerObject(updatedItemRev), true);
					}

				}
				else
				{
					// When the dialog is cancelled, no dates are saved and the revisions are
					// passed to DeleteItemIterations.
					this.GetItemDataMgr().DeleteItemIterations(itemRevs);
				}
			}
			catch (System.Exception e)
			{
				// Pending updates are cleared only when Updates is an ArrayList with entries, so
				// no refresh is reported for a failed edit.
				ArrayList list = context.ChangeList.Updates as ArrayList;
				if (list != null && list.Count > 0) list.Clear();
				// Iterations are kept when IsEditingRev reports an edit in progress.
				if (itemRevs != null && itemRevs.Count > 0 && !IsEditingRev(context))
				{
					this.GetItemDataMgr().DeleteItemIterations(itemRevs);
				}
				ItemRestrictionUtility.HandleException(e,12);
			}

			#endregion
		}

		#endregion

		#region OnUpdate Override Method

		public override void OnUpdate(ExplorerCommandContext context, ref ExplorerCommand.CommandState commandState)
		{
			// The command is always visible; it becomes enabled only if every check below passes.
			commandState.Visible = true;
			commandState.Enabled = false;
			if (IsAdvanceFindDuringEdit(context))
			{
				//If current window or oncring window of advance find window then return
				return;
			}

			bool value = true;
			List<ItemRevisionExplorerObject> itemExpObjs = this.GetItemRevsFromMultiSel(context, false, false);
			if (itemExpObjs == null || itemExpObjs.Count < 1)
			{
				return;
			}

			foreach (ItemRevisionExplorerObject itemRev in itemExpObjs)
			{
				// One failing revision disables the command for the whole selection; for example,
				// if the second of three revisions is under change order, the command is disabled.
				if (itemRev.ItemRevision.LifecycleID != 2
					|| itemRev.ItemRevision.ControlledByChangeOrder
					|| !this.GetItemDataMgr().IsLatestVersion(itemRev.ItemRevision, false))
				{
					value = false;
					break;
				}
			}

			commandState.Enabled = value;
		}

		#endregion
		#endregion
		#endregion
	}
}
