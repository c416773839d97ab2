/*
 * Represents one vault as a leaf node under MasterVault, wrapping its resource store, the name of
 * its creator and its resource summaries. On construction it asks ConfigUtil whether the vault is
 * at the latest version and records whether its database exists; these two flags choose the node
 * icon. The size and count properties combine the onsite and offsite summaries. RefreshState
 * copies the state of the matching vault that the parent built on its last refresh.
 */
using System;
using System.Collections;
using System.Linq;
using Autodesk.Connectivity.WebServices;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common;
using Connectivity.Server.Common.Currency;

namespace Connectivity.Application.FilestoreConsole
{
    public class Vault : IExplorerTreenode
    {
        #region Member Variables
        private IExplorerTreenode m_parentNode = null;
        private ResourceStore m_vault = null;
        private bool m_isLagacy = false;
        private string m_createuserName = null;
        private ResourceSummaries m_resourceSummaries;
        private bool m_dbExists = true;
        #endregion

        #region Constructor
        public Vault(IExplorerTreenode parentNode, ResourceStore vault, UserInfo createuser,ResourceSummaries summaries)
        {
            m_parentNode = parentNode;
            m_vault = vault;
            // A missing user record gives an empty creator name instead of null.
            m_createuserName = createuser == null ? string.Empty : createuser.User.Name;
            m_resourceSummaries = summaries;
            Init();
        }

        /// <summary>
        /// Any error from the version check is caught; only the two error codes below change the
        /// defaults.
        /// </summary>
        private void Init()
        {
            try
            {
                m_isLagacy = !ConfigUtil.Instance.IsVaultOfLatestVersion(Name);
                m_dbExists = true;
            }
            catch (Exception e)
            {
                int errorCode = ManagerMessageBox.ParseErrorCode(e);
                // A missing database or an unknown version marks the vault as legacy with no
                // database. Other errors leave it marked as current with the database present.
                if (errorCode == ErrorEnums.KnowledgeVaultDoesNotExist || errorCode == ErrorEnums.UnknownVersion)
                {
                    m_dbExists = false;
                    m_isLagacy = true;
                }
            }
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// The setter replaces the store from which the name, Id, dates and enabled flags are read.
        /// </summary>
        public Connectivity.Server.Common.Currency.ResourceStore KnowledgeVaultObject
        {
            get { return m_vault; }
            set { m_vault = value; }
        }

        public string DisplayName
        {
            get
            {
                return m_vault.VaultName;
            }
        }

        public string CreatedBy
        {
            get
            {
                return m_createuserName;
            }
        }

        /// <summary>
        /// Formats the creation date with the current culture's short date pattern and drops the
        /// time.
        /// </summary>
        public string CreatedDate
        {
            get
            {
                DateTime temp = m_vault.CreateDate;
                return temp.ToShortDateString();
            }
        }

        public string NTFSRoot
        {
            get
            {
                return m_vault.NTFSRoot;
            }
        }

        /// <summary>
        /// Offsite plus onsite. For example, 200 offsite and 300 onsite give 500, where
        /// LocalFilestoreSize would give 300. Without summaries the result is 0.
        /// </summary>
        public long TotalFilestoreSize
        {
            get
            {
                if (m_resourceSummaries == null)
                {
                    return 0;
                }

                return m_resourceSummaries.Offsite.ResourcesSize + m_resourceSummaries.Onsite.ResourcesSize;
            }
        }

        public long LocalFilestoreSize
        {
            get
            {
                if (m_resourceSummaries == null)
                {
                    return 0;
                }
                return m_resourceSummaries.Onsite.ResourcesSize;
            }
        }

        /// <summary>
        /// Counts follow the same rule as the sizes: both sites are added, or the result is 0
        /// without summaries.
        /// </summary>
        public int TotalFilestoreCount
        {
            get
            {
                if (m_resourceSummaries == null)
                {
                    return 0;
                }
                return m_resourceSummaries.Offsite.ResourcesCount + m_resourceSummaries.Onsite.ResourcesCount;
            }
        }

        public int LocalFilestoreCount
        {
            get
            {
                if (m_resourceSummaries == null)
                {
                    return 0;
                }
                return m_resourceSummaries.Onsite.ResourcesCount;
            }
        }

        public long Id
        {
            get
            {
                return m_vault.VaultId;
            }
        }

        public bool IsLegacy
        {
            get
            {
                return m_isLagacy;
            }
        }

        public bool DoesDbExist
        {
            get
            {
                return m_dbExists;
            }
        }

        #endregion

        #region IExplorerTreenode Members

        public IExplorerTreenode GetParent()
        {
            return m_parentNode;
        }

        public bool HasChildren
        {
            get
            {
                return false;
            }
        }

        public bool SortChildren
        {
            get
            {
                return true;
            }
        }

        public ArrayList GetChildHierarchy()
        {
            return GetChildren();
        }

        public ArrayList GetChildren()
        {
            return null;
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
        #endregion

        #region IExplorerObject Members

        public string Name
        {
            get
            {
                return m_vault.VaultName;
            }
        }

        /// <summary>
        /// The parent must be a MasterVault that already holds a vault with this Id, so the parent
        /// has to be refreshed first. The fields of that newer object are copied into this one,
        /// which keeps this instance in the tree.
        /// </summary>
        public void RefreshState()
        {
            MasterVault container = GetParent() as MasterVault;
            Vault newVault = container.GetChildren().Cast<Vault>().FirstOrDefault(vlt => vlt.Id == this.Id);

            m_vault = newVault.m_vault;
            m_resourceSummaries = newVault.m_resourceSummaries;
            m_createuserName = newVault.m_createuserName;
            m_isLagacy = newVault.m_isLagacy;
            m_dbExists = newVault.m_dbExists;
        }

        #endregion

        #region IBrowseInfo Members

        /// <summary>
        /// The warning icon comes first: a vault with no database or a legacy vault gets it even
        /// when its filestore is enabled. Only a current vault with its database reaches the
        /// enabled check.
        /// </summary>
        public ImageInfo GetImage()
        {
            if (!this.DoesDbExist || this.IsLegacy)
            {
                return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.VaultIconWarningRegular);
            }
            else if (!this.IsVaultEnabled)
            {
                return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.VaultIconDisabledFilestore);
            }
            else
            {
                return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.VaultIconRegular);
            }
        }

        #endregion

        #region IDragDropExplorerObject Members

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

        #endregion

        #region Object overrides
        /// <summary>
        /// Vaults are equal when their Ids match, whatever else differs.
        /// </summary>
        public override bool Equals(object obj)
        {
            Vault vault = obj as Vault;
            if (vault == null)
                return false;

            return vault.Id == Id;
        }

        public override int GetHashCode()
        {
            int hashCode = GetType().GetHashCode();
            return hashCode + m_vault.VaultGuid.GetHashCode();
        }
        #endregion

        public string HelpContext
        {
            get
            {
                return "Vault";
            }
        }

        /// <summary>
        /// Requires both the filestore and indexing to be enabled on the store.
        /// </summary>
        public bool IsVaultEnabled
        {
            get
            {
                return m_vault.FilestoreEnabled && m_vault.IndexingEnabled;
            }
        }
    }
}
