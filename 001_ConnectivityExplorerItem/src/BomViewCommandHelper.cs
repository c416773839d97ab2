/*
 * Recursive helpers over a DevExpress tree whose node Tags hold explorer objects. One gathers
 * whether a subtree holds checked and unchecked objects, and the other applies a check-state
 * change to a node and, optionally, to its descendants. Both leave the per-object work to
 * delegates supplied by the caller.
 */
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;

using Connectivity.Services.ChangeOrder;
using Connectivity.Services.Item;
using Connectivity.Explorer.Framework;
using Connectivity.Explorer.ChangeOrderObjects;
using Connectivity.Explorer.ChangeOrderObjects.Services;
using Connectivity.Explorer.ChangeOrderObjects.Currencies;
using Connectivity.Explorer.ChangeOrderObjects.ServicesOld;
using Connectivity.Explorer.ChangeOrderObjects.Forms;
using Connectivity.Services.LifeCyclesAndRevisions;
using Connectivity.Explorer.Document;

using ConnectivityProperties = Autodesk.Connectivity.WebServices.Properties;
using Connectivity.Explorer.Pdm;

using Shared_Item_UI = Connectivity.Explorer.Item.UI;
using Connectivity.Explorer.Item.Forms;

namespace Connectivity.Explorer.Item
{
    static internal class BomViewCommandHelper
    {
        /// <summary>
        /// Results are ORed into the ref flags, so callers must start them at false. A missing Tag,
        /// or a Tag that is not an explorer object, reaches the delegate as null.
        /// </summary>
        public static void QueryTreeNodeCheckStates(AddRelatedItemsUtils.QueryExplorerObjectCheckStateDelegate queryCheckStateDel, TreeListNode node, ref bool hasChecked, ref bool hasUnchecked)
        {
            if (null == node)
                return;

            IExplorerObject explorerObj = node.Tag as IExplorerObject;
            // Each node visited adds what it has to both flags.
            bool nodeHasChecked, nodeHasUnchecked;
            queryCheckStateDel(explorerObj, out nodeHasChecked, out nodeHasUnchecked);
            hasChecked |= nodeHasChecked;
            hasUnchecked |= nodeHasUnchecked;

            // Once both flags are true the answer cannot change, so the rest of this subtree is
            // skipped.
            if (true == hasChecked && true == hasUnchecked)
                return;

            if (null != node.Nodes && node.Nodes.Count > 0)
            {
                foreach (TreeListNode curNode in node.Nodes)
                {
                    QueryTreeNodeCheckStates(queryCheckStateDel, curNode, ref hasChecked, ref hasUnchecked);
                }
            }
        }

        /// <summary>
        /// Pre-order: the node changes before its children, and children are visited only when
        /// recursive is true, each with the same addToCOType.
        /// </summary>
        public static void ChangeNodeCheckState(AddRelatedItemsUtils.ChangeExplorerObjectCheckStateDelegate changeCheckStateDel, TreeListNode node, bool recursive, ItemRevision.AddToCOTypes addToCOType)
        {
            if (null == node)
                return;

            IExplorerObject explorerObj = node.Tag as IExplorerObject;
            changeCheckStateDel(explorerObj, addToCOType);

            if (true == recursive && null != node.Nodes && node.Nodes.Count > 0)
            {
                foreach (TreeListNode curNode in node.Nodes)
                {
                    ChangeNodeCheckState(changeCheckStateDel, curNode, recursive, addToCOType);
                }
            }
        }
    }
}
