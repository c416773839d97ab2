/*
 * Forms the management node of the tree. It holds two LogGroup children, one for the console log
 * and one for the filestore log. Each group gets a factory that builds its settings only when they
 * are first needed. Refreshing this node refreshes both groups, and its child hierarchy lists the
 * groups followed by every log file they currently hold.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    internal class ManagementLog : IExplorerTreenode
    {
        #region Member Variables
        private IExplorerTreenode m_parentNode = null;
        private List<IExplorerTreenode> m_children = new List<IExplorerTreenode>();
        #endregion

        #region Constructor
        public ManagementLog(IExplorerTreenode parent)
        {
            m_parentNode = parent;

            // The lambdas defer creating the settings objects, so the configuration is read on a
            // group's first refresh made while signed in, not here.
            LogGroup consoleLog = new LogGroup(this, Strings.consoleLogNodeName, () => { return new ConsoleLogFileInformation(); });
            LogGroup filestoreLog = new LogGroup(this, Strings.filestoreLogNodeName, () => { return new FilestoreLogFileInformation(); });
            m_children.Add(consoleLog);
            m_children.Add(filestoreLog);
        }

        #endregion


        #region IExplorerTreenode Members

        public string DisplayName
        {
            get
            {
                return Strings.managementNodeName;
            }
        }

        public IExplorerTreenode GetParent()
        {
            return m_parentNode;
        }

        /// <summary>
        /// Always true, since the constructor adds both groups.
        /// </summary>
        public bool HasChildren
        {
            get
            {
                return true;
            }
        }

        public bool SortChildren
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Flattens two levels: the groups first, then the files of each group in group order. For
        /// example, groups holding 3 and 5 files give 10 entries.
        /// </summary>
        public ArrayList GetChildHierarchy()
        {
            ArrayList firstLevelChildHierachy = GetChildren();
            ArrayList childHierarchy = new ArrayList(firstLevelChildHierachy);

            try
            {
                // Every child is cast to LogGroup, which holds because the constructor adds only
                // LogGroups.
                foreach (LogGroup child in firstLevelChildHierachy)
                {
                    if (child != null && child.HasChildren)
                    {
                        childHierarchy.AddRange(child.GetChildren());
                    }
                }
            }
            catch (Exception)
            {                
                // If anything fails while collecting the files, only the groups are returned.
                return firstLevelChildHierachy;
            }

            return childHierarchy;
        }

        public ArrayList GetChildren()
        {
            return new ArrayList(m_children);
        }

        public System.Collections.ArrayList GetContainedObjects()
        {
            return null;
        }

        public object ContainedObject
        {
            get
            {
                return null;
            }
        }
       

        public bool DragSource
        {
            get
            {
                return false;
            }
        }

        public Connectivity.Explorer.Framework.IExplorerDropHandler DropHandler
        {
            get
            {
                return null;
            }
        }

        public string HelpContext
        {
            get
            {
                return "Management";
            }
        }
        #endregion

        #region IExplorerObject Members

        public string Name
        {
            get
            {
                return this.DisplayName;
            }
        }

        /// <summary>
        /// Each group rescans its folder, so after this call HasChildren and GetChildren reflect
        /// what is on disk.
        /// </summary>
        public void RefreshState()
        {
            foreach (IExplorerTreenode child in m_children)
            {
                ((IExplorerObject)child).RefreshState();
            }
        }

        #endregion

        #region IBrowseInfo Members

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.RoleIcon);
        }

        #endregion
    }
}
