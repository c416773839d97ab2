using System;
using System.Collections;

using Connectivity.Application.VaultBase;
using Connectivity.Explorer.Framework;

namespace Connectivity.Explorer.Item
{
    /// <summary>The navigation node of the vault's items; its view lists them. Every instance is the same node.</summary>
    public class ItemMaster : IExplorerTreenode
    {
        public string Name
        {
            get { return Resource.IDS_ITEM_MASTER; }
        }

        public string DisplayName
        {
            get { return Resource.IDS_ITEM_MASTER; }
        }

        public string HelpContext
        {
            get { return "Item Master"; }
        }

        public object ContainedObject
        {
            get { return null; }
        }

        public bool DragSource
        {
            get { return false; }
        }

        public IExplorerDropHandler DropHandler
        {
            get { return null; }
        }

        /// <summary>
        /// The node is a leaf in the tree, and the items appear only in its content view.
        /// </summary>
        public bool HasChildren
        {
            get { return false; }
        }

        public bool SortChildren
        {
            get { return false; }
        }

        public IExplorerTreenode GetParent()
        {
            return null;
        }

        public ArrayList GetChildHierarchy()
        {
            return new ArrayList();
        }

        public ArrayList GetChildren()
        {
            return new ArrayList();
        }

        /// <summary>The latest revisions of the vault's items.</summary>
        public ArrayList GetContainedObjects()
        {
            // The revisions are fetched again on every call, so each result is a new list.
            return new ArrayList(ItemRevisionExplorerObject.ToExplorer(ItemDataMgr.Instance.GetTipItemRevisions()));
        }

        public void RefreshState()
        {
        }

        public ImageInfo GetImage()
        {
            return VaultImages.GetImageInfo(VaultImages.ImageIds16.ItemMaster);
        }

        /// <summary>
        /// All instances count as the same node, so a new ItemMaster matches one already in the
        /// tree.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is ItemMaster;
        }

        public override int GetHashCode()
        {
            // The hash comes from the type so that equal instances hash alike.
            return typeof(ItemMaster).GetHashCode();
        }
    }

    /// <summary>The explorer type of the item master node: its view is the item list.</summary>
    public class ItemMasterType : IExplorerObjectType
    {
        private ItemMasterControl m_control;

        public override Type Type
        {
            get { return typeof(ItemMaster); }
        }

        public override IViewProvider ContentViewProvider(IExplorerObject instance)
        {
            // One control is reused for every instance, and a new one is made only once the old
            // one has been disposed.
            if (m_control == null || m_control.IsDisposed)
                m_control = new ItemMasterControl();
            return new ViewProvider(m_control, false);
        }
    }
}
