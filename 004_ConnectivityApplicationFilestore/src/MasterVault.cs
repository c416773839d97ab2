/*
 * Forms the tree node that lists every vault on the site as Vault children and provides totals for
 * the report view. Its vault list and update flag are static, so all MasterVault instances share
 * and rebuild the same list. RefreshState clears the list. While signed in, it then loads the
 * resource stores, their creators and their resource summaries in three service calls, and builds
 * one Vault per store. Errors are shown in a message box instead of being thrown.
 */
using System;
using System.Collections;
using System.Linq;
using Autodesk.DataManagement.Client.Framework.Vault.Currency.Connections;
using Connectivity.ClientShared.VaultManager;
using Connectivity.Explorer.Framework;
using Connectivity.Server.Common;

namespace Connectivity.Application.FilestoreConsole
{
    public class MasterVault : IExplorerTreenode
    {
        #region Member Variables
        private IExplorerTreenode m_parent = null;

        #endregion

        #region Constructors
        public MasterVault(IExplorerTreenode parent)
        {
            m_parent = parent;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Number of vaults from the last refresh, or zero when there is no list.
        /// </summary>
        public int ChildrenCount
        {
            get
            {
                if (m_vaults == null)
                    return 0;
                return m_vaults.Count;
            }
        }
        
        public int VaultEnabledCount
        {
            get
            {
                return GetEnabledVaultCount();
            }
        }
        
        /// <summary>
        /// Counts the vaults whose store has the filestore enabled; unlike Vault.IsVaultEnabled,
        /// this does not look at indexing.
        /// </summary>
        private int GetEnabledVaultCount()
        {
            return m_vaults.Cast<Vault>().Count(v => (v.KnowledgeVaultObject.FilestoreEnabled));
        }
        /// <summary>
        /// Adds up each vault's onsite size only, so offsite resources are left out. For example,
        /// vaults with 300 and 200 onsite bytes give 500, and a vault without summaries adds 0.
        /// </summary>
        public long TotalFilestoreSize
        {
            get
            {
                long tmpCount = 0;
                if (m_vaults != null)
                {
                    foreach (Vault value in m_vaults)
                    {
                        tmpCount += value.LocalFilestoreSize;
                    }
                }
                return tmpCount;
            }
        }

        /// <summary>
        /// True as soon as any vault was marked legacy by its own Init.
        /// </summary>
        public bool HasLegacyVaults
        {
            get
            {
                if (m_vaults != null && m_vaults.Count > 0)
                {
                    foreach (Vault current in m_vaults)
                    {
                        if (current.IsLegacy)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }
        #endregion

        #region IExplorerTreenode Members

        public string DisplayName
        {
            get
            {
                return Resource.ResourceUtil.GetString("MasterVaultTitle");
            }
        }

        public IExplorerTreenode GetParent()
        {
            return m_parent;
        }

        public bool HasChildren
        {
            get
            {
                return (m_vaults.Count > 0);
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

        /// <summary>
        /// Returns the shared static list itself, so callers see later clears and refills, and any
        /// change they make affects every instance.
        /// </summary>
        public ArrayList GetChildren()
        {
            return m_vaults;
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
                return this.DisplayName;
            }
        }

        void UpdateChildren()
        {
            // Guards against a nested refresh while one is running; the nested call returns
            // without touching the list.
            if (m_updatingInProcess)
                return;
           
            // The list is cleared before the sign-in check, so a refresh made while signed out
            // leaves no vaults.
            m_vaults.Clear();

            if (!SecurityService.IsSignedIn)
                return;

            m_updatingInProcess = true;

            try
            {
                PopulateAllKnowledgeVaults();
                return;
            }
            catch (Connectivity.Core.Exceptions.EncodableException encodableException)
            {
                ManagerMessageBox.Show(encodableException);
                return;
            }
            catch (Exception e)
            {
                ManagerMessageBox.Show(e);
                return;
            }
            finally
            {
                // The flag is reset on success and on every error path, so a failed load does not
                // block later refreshes.
                m_updatingInProcess = false;
            }
        }

        private void PopulateAllKnowledgeVaults()
        {
            var vaults = SiteService.GetResourceStores(false);
            if (!vaults.Any())
            {
                return;
            }
            
            // The creators of all stores are fetched in one call, in store order.
            var knowledgeVaultsUsers = ((Autodesk.Connectivity.WebServices.AdminServiceBase)SecurityService.Manager.AdminService).GetUserInfosByUserIds(vaults
                .Select(vlt => vlt.CreateUserId)
                .ToArray());

            var summaries = SiteService.GetResourceSummaries(vaults.Select(rs => rs.VaultName).ToArray());

            // Users and summaries are paired with stores by index, so both results must come back
            // in the same order and length as the stores.
            for(int i = 0; i < vaults.Length; i++)
            {
                m_vaults.Add(new Vault(this, vaults[i], knowledgeVaultsUsers[i], summaries[i]));
            }
        }

        public void RefreshState()
        {
            this.UpdateChildren();
        }

        #endregion

        #region IBrowseInfo Members

        public ImageInfo GetImage()
        {
            return FrameworkImages.GetImageInfo(FrameworkImages.ImageIds16.RoleIcon);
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

        public string HelpContext
        {
            get
            {
                return "MasterVault";
            }
        }
        #endregion

        /// <summary>
        /// Static, and so shared by all instances.
        /// </summary>
        private static bool m_updatingInProcess = false;
        private static ArrayList m_vaults = new ArrayList();
    }
}
