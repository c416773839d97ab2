/*
 * An explorer command that marks the selected bill-of-materials row as having a static quantity
 * while an edit/create form shows its BOM tab. OnUpdate shows the command only in edit or new
 * mode, with the tree displayed, compare mode off and the latest revision shown. It enables the
 * command only for a non-static direct child of the root. OnExecute walks the same chain of form,
 * tab and tree and calls BOMHelper with the root and selected tags. It then fires a
 * quantity-change event carrying a rebuilt copy of the node. Errors during execution are shown in
 * a message box.
 */
using System;
using Connectivity.Explorer.Framework;

namespace Connectivity.Explorer.Item
{
	public class BOMStaticQtyCommand : ExplorerCommand
	{
		public BOMStaticQtyCommand()
		{
		}

		public override void OnExecute(ExplorerCommandContext context)
		{
			try
			{
				// Any active control other than the edit/create form wrapper ends the command
				// silently.
				EditCreateForm.EditCreateFormControlObject activeControlObj =
				context.ActiveControl as EditCreateForm.EditCreateFormControlObject;

				if (activeControlObj == null)
					return;

				EditCreateForm eCrForm = activeControlObj.Control as EditCreateForm;

				if (eCrForm == null)
					return;

				if (eCrForm.TabControl.VisibleControl is ItemRevBomControl)
				{
					ItemRevBomControl gcmBom = (ItemRevBomControl)eCrForm.TabControl.VisibleControl;
					ItemUIObject eBomNodeTag = (ItemUIObject)gcmBom.SelectedTreeListNode.Tag;
					if (eBomNodeTag == null)
						return;

					var treeList = gcmBom.TreeList;

					if (treeList == null)
						return;

					// The row at visible index 0 is taken as the BOM root passed to BOMHelper.
					var rootNode = treeList.GetNodeByVisibleIndex(0);

					if (rootNode == null)
						return;

					ItemUIObject eBomRootTag = (ItemUIObject)rootNode.Tag;
					// The manager is only checked here; a null instance raises a plain exception,
					// which the catch shows in a message box.
					ItemDataMgr eAppMgr = GetItemDataMgr();
					if (eAppMgr == null)
						throw new Exception();
					BOMHelper.BOMSetIsStatic(eBomRootTag, eBomNodeTag, true);

					// The copy keeps the selected node's revision, base quantity, order, root,
					// occurrence path and reference designator, passes true in the fourth position
					// and uses edit mode.
					var compt = new ItemUIObject(
						eBomNodeTag.ItemRevision, eBomNodeTag.BaseQty, eBomNodeTag.BOMOrder,
						true, eBomNodeTag.RootIID, eBomNodeTag.OccurrencePath, eBomNodeTag.RefDesId,  ComponentMode.EDIT_MODE);

					System.Collections.Generic.List<ItemUIObject> compList = new System.Collections.Generic.List<ItemUIObject>();
					compList.Add(compt);

					// The dirty flag is set before the event fires, so handlers already see the
					// BOM tab as changed.
					eCrForm.TabControl.BomControl.IsDirty = true;
					// This is a direct cast: a BomEditor of another type throws
					// InvalidCastException, which the catch below shows.
					var bm = (BomUIMgr)eCrForm.TabControl.BomControl.BomEditor;
					bm.FireQtyChangeEvent(compList);
				}
			}
			catch (Exception e)
			{
				Common.CommonMessageBox.Show(e);
			}
		}

		public override void OnUpdate(ExplorerCommandContext context, ref CommandState commandState)
		{
			// Starts hidden, disabled and unchecked; every early return below leaves the command
			// in this state.
			commandState.Visible = false;
			commandState.Enabled = false;
			commandState.Checked = false;

			//Note:Prevents trying to display a 'Static Instance Qty' command when, for example,
			//a DataBound EditCreate control (File or Manufacturer?) is the current GCM tab and visibale control.
			//A DataBound control doesn't have a TreeList member, but the generic 'visible' control
			//can be of any type, 'ItemRevBomControl' in this case.

			EditCreateForm.EditCreateFormControlObject activeControlObj =
				context.ActiveControl as EditCreateForm.EditCreateFormControlObject;

			if (activeControlObj == null)
				return;

			EditCreateForm eCrForm = activeControlObj.Control as EditCreateForm;

			if (eCrForm == null)
				return;

			if (eCrForm.TabControl.VisibleControl is ItemRevBomControl)
			{
				ItemRevBomControl gcmBom = (ItemRevBomControl)eCrForm.TabControl.VisibleControl;
				if (gcmBom.Mode == ComponentMode.EDIT_MODE || gcmBom.Mode == ComponentMode.NEW_MODE)
				{
					if (gcmBom.IsTreeDisplayed && !gcmBom.CompareMode && gcmBom.IsLatetestRevisionDisplayed)
					{
						ItemUIObject eBomNodeTag = (ItemUIObject)gcmBom.SelectedTreeListNode.Tag;
						if (eBomNodeTag != null)
						{
							commandState.Visible = true;
							// An already-static node shows as checked and disabled, so the command
							// only turns static on, matching the true passed by OnExecute.
							if (eBomNodeTag.IsStatic)
							{
								commandState.Checked = true;
								commandState.Enabled = false;
							}
							else
							{
								commandState.Checked = false;
								commandState.Enabled = true;
							}

							// Only level-1 nodes, the direct children of the root, stay enabled;
							// for example, a level-2 grandchild is visible but disabled.
							if (1 != gcmBom.SelectedTreeListNode.Level)
							{
								commandState.Enabled = false;
							}
						}
					}
				}
			}
		}

		private ItemDataMgr GetItemDataMgr()
		{
			return ItemDataMgr.Instance;
		}
	}
}
