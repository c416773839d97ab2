/*
 * Builds an editable naming scheme for item lifecycle states and writes edited names back to the
 * server. The constructor loads every lifecycle definition and wraps them in one scheme whose
 * states follow the definitions' order; the admin UI reads it through GetSchemeCount and
 * GetScheme. SyncToServer pairs each definition with the state at the same index in scheme 0,
 * saves changed names, then refreshes the open item view and the item data manager's lifecycle
 * definition.
 */
namespace Connectivity.Explorer.Item.Admin
{
    using System.Collections.Generic;

    using Connectivity.Common;
    using Connectivity.Services.LifeCyclesAndRevisions;
    using Connectivity.Explorer.Framework;
    using Connectivity.Explorer.Admin;
    using Connectivity.Services.Item;

    public class ItemLifeCycleNamesController : ILifeCyclesSchemeNamesController
    {
        /// <summary>
        /// Filled by init and walked again by SyncToServer in the same order as the states of the
        /// first scheme.
        /// </summary>
        private List<LifeCycleDefinition> m_definitions = null;
        private List<LifeCyclesSchemeNamedControlled> m_schemePairs = new List<LifeCyclesSchemeNamedControlled>();

        public ItemLifeCycleNamesController()
        {
            init();
        }

        public bool init()
        {
            m_definitions = LifeCycleServices.Instance.GetAllLifeCycleDefs();
            RealNameDisplayNamePair nnpFixed = new RealNameDisplayNamePair("none", "none");

            List<RealNameDisplayNamePair> nnps = new List<RealNameDisplayNamePair>(m_definitions.Count);

            string displayName;
            foreach (ILifeCycleState ldef in m_definitions)
            {
                displayName = ldef.DefaultName;
                // The four built-in states are matched case-insensitively on DefaultName and shown
                // with localized resource text; for example a DefaultName of "released" gets
                // Resource.IDS_RELEASED, while any other state keeps its DefaultName.
                if (string.Compare(ldef.DefaultName, "Work In Progress", true) == 0)
                {
                    displayName = Resource.IDS_WIP; //"Work In Progress";
                }
                else if (string.Compare(ldef.DefaultName, "In Review", true) == 0)
                {
                    displayName = Resource.IDS_PENDING; //"In Review";
                }
                else if (string.Compare(ldef.DefaultName, "Released", true) == 0)
                {
                    displayName = Resource.IDS_RELEASED; //"Released";
                }
                else if (string.Compare(ldef.DefaultName, "Obsolete", true) == 0)
                {
                    displayName = Resource.IDS_OBSOLETE; //"Obsolete";
                }
                // One pair per definition, added in definition order, so a state's index in the
                // scheme equals the definition's index in m_definitions.
                nnps.Add(new RealNameDisplayNamePair(displayName, ldef.Name));
            }

            // Each init call appends a scheme, so calling it again leaves the scheme at index 0
            // unchanged.
            m_schemePairs.Add(new LifeCyclesSchemeNamedControlled(nnpFixed, nnps));
            return true;
        }

        public int GetSchemeCount()
        {
            return m_schemePairs.Count;
        }

        public ILifeCyclesSchemeNamesControlled GetScheme(int schemeIdx)
        {
            // Out-of-range indexes, including negative ones, give null instead of throwing.
            if ((schemeIdx >= 0) && (schemeIdx < m_schemePairs.Count))
                return m_schemePairs[schemeIdx];
            return null;
        }

        public void SyncToServer()
        {
            bool needRefreshProperties = false;
            int iState = 0;
            foreach (ILifeCycleState ldef in m_definitions)
            {
                // Relies on scheme 0 holding at least as many states as there are definitions, in
                // the same order.
                string displayName = m_schemePairs[0].States[iState].DisplayName;

                // Empty names are ignored and the comparison ignores case, so a change in letter
                // case alone is not saved.
                if (!StringUtils.IsNullOrEmpty(displayName) && (string.Compare(ldef.Name, displayName, true) != 0))
                {
                    ldef.Name = displayName;
                    LifeCycleServices.Instance.SetLifeCycleDef(ldef as LifeCycleDefinition);
                    needRefreshProperties = true;
                }
                ++iState;
            }
            if (!needRefreshProperties)
                return;

            if (ExplorerApp.Application.ExplorerForm.ViewControl != null)
            {
                // The item master view reloads just its properties; any other view gets a general
                // Refresh.
                if (ExplorerApp.Application.ExplorerForm.ViewControl is ItemMasterControl)
                {
                    (ExplorerApp.Application.ExplorerForm.ViewControl as ItemMasterControl).RefreshProperties();
                }
                else
                    ExplorerApp.Application.ExplorerForm.ViewControl.Refresh();
            }

            if (ItemDataMgr.InstanceExists)
            {
                // Refresh its lifecycle definition so that it's up to date with what's on the server.  This
                // guarantees that when we try to refresh properties, we won't fail.
                ItemDataMgr.Instance.RefreshLifeCycleDefinition();
            }
        }
    }
}
