using System;
using System.Collections;
using System.Windows.Forms;
using Connectivity.Common;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    /// <summary>
    /// Root tree node of the console. Its children are fixed at construction as the master store
    /// and the management log, in that display order.
    /// </summary>
    public class AdminTool : IExplorerTreenode
    {
        #region 3rd party methods

        #region IExplorerTreenode Members

        /// <summary>
        /// Returns the live list, not a copy, so callers that change it change the tree.
        /// </summary>
        public ArrayList GetChildren()
        {
            return m_children;
        }

        public ArrayList GetContainedObjects()
        {
            return null;
        }

        /// <summary>
        /// Gets the type of object that is contained by the treenode.
        /// </summary>
        /// <returns>The type of object that is contained by the treenode.</returns>
        public IExplorerObjectType GetContainedType()
        {
            return null;
        }


        /// <summary>
        /// Gets the treenode containing the search results.
        /// </summary>
        /// <returns>The search node.</returns>
        public IExplorerTreenode GetSearchFolder()
        {
            return null;
        }

        /// <summary>
        /// Gets the Parent Treenode
        /// </summary>
        /// <returns>The parent treenode.</returns>
        public IExplorerTreenode GetParent()
        {
            return null;
        }

        /// <summary>
        /// Gets the root treenode.
        /// </summary>
        /// <returns>The root treenode.</returns>
        public IExplorerTreenode GetRootnode()
        {
            return this;
        }

        /// <summary>
        /// Gets the element children for the treenode.
        /// </summary>
        /// <returns>An Array of elements.</returns>
        public ArrayList GetChildHierarchy()
        {
            return GetChildren();
        }


        /// <summary>
        /// Determines if the treenode has children.
        /// </summary>
        public bool HasChildren
        {
            // Always true, because the constructor always adds two children.
            get { return true; }
        }

        /// <summary>
        /// Determines if the Treenode should sort its children.
        /// </summary>
        public bool SortChildren
        {
            // False so the children keep their insertion order, master store before management
            // log.
            get { return false; }
        }

        #endregion

        #region ISortableTreenodeChildren Members

        /// <summary>
        /// Gets the contained object.
        /// </summary>
        /// <value>The contained object.</value>
        public object ContainedObject
        {
            get { return null; }
        }

        #endregion

        #region IExplorerObject Members

        public string HelpContext
        {
            get
            {
                return "AdminTool";
            }
        }

        /// <summary>
        /// Gets the name of this instance.
        /// </summary>
        public string Name
        {
            get
            {
                return ConfigUtil.Instance.LocalSiteName;
            }
        }

        /// <summary>
        /// Updates the objects state from the vault.
        /// </summary>
        public void RefreshState()
        {
            // Global configuration state is reloaded before the children refresh, so they read the
            // new values.
            ConfigUtil.Instance.InitializeAllState();
            UpdateChildren();
        }

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.LocalDataAccess);
        }

        public bool DragSource
        {
            get { return false; }
        }

        public IExplorerDropHandler DropHandler
        {
            get { return null; }
        }

        #endregion

        #endregion

        private MasterVault m_masterVault;
        private ManagementLog m_managementLog;

        private ArrayList m_children;

        public AdminTool()
        {
            m_masterVault = new MasterVault(this);
            m_managementLog = new ManagementLog(this);

            // Capacity 4 is only a size hint; only two nodes are ever added.
            m_children = new ArrayList(4);
            m_children.Add(m_masterVault);
            m_children.Add(m_managementLog);

            // Each child refreshes as soon as it is built, so creating an AdminTool contacts the
            // store straight away.
            foreach (IExplorerTreenode node in m_children)
            {
                node.RefreshState();
            }
        }

        public MasterVault MasterVault
        {
            get { return m_masterVault; }
        }

        #region IExplorerObject Members

        public string DisplayName
        {
            get { return ConfigUtil.Instance.LocalSiteNameWithDescription; }
        }

        #endregion

        private void UpdateChildren()
        {
            foreach (IExplorerTreenode child in m_children)
            {
                if (child != null)
                    child.RefreshState();
            }
        }
    }

    /// <summary>
    /// Object type for AdminTool. Every instance shares one view provider, which is built once in
    /// the constructor.
    /// </summary>
    public class AdminToolType : IExplorerObjectType, ITreenodeProvider
    {
        private ViewProvider m_viewProvider;

        public AdminToolType()
        {
            IExplorerControl control = new AdminReportControl();
            m_viewProvider = new ViewProvider(control, false);
        }

        public override ISearchProvider SearchProvider
        {
            get { return null; }
        }

        public override ITreenodeProvider TreenodeProvider
        {
            get { return this; }
        }

        public override Type Type
        {
            get { return typeof (AdminTool); }
        }

        public override IViewProvider ContentViewProvider(IExplorerObject instance)
        {
            return m_viewProvider;
        }

        #region IExplorerTreenode Members

        /// <summary>
        /// Gets the root treenode.
        /// </summary>
        /// <returns>The root treenode.</returns>
        public IExplorerTreenode GetRootnode()
        {
            // Builds a new root each call, so each call repeats the constructor's child refresh.
            return new AdminTool();
        }

        #endregion

        public IExplorerObjectType GetContainedType()
        {
            return null;
        }

        public IExplorerTreenode GetSearchFolder()
        {
            return null;
        }

        public IExplorerTreenode GetTrashBinNode()
        {
            return null;
        }
    }
}
