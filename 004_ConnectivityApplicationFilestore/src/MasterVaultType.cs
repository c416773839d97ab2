/*
 * Registers MasterVault with the explorer framework. It supplies the node's report view and names
 * Vault as the type the node contains. The report control and its view provider are built once in
 * the constructor. The same provider is returned for every MasterVault instance.
 */
using System;
using Connectivity.Common.Windows;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{
    public class MasterVaultType : IExplorerObjectType, ITreenodeProvider
    {
        #region Member Variables
        private ViewProvider m_viewProvider = null;

        #endregion

        #region Constructor
        public MasterVaultType()
        {
            IExplorerControl reportControl = new MasterVaultViewReportControl();
            m_viewProvider = new ViewProvider(reportControl, false);
        }
        #endregion

        #region Overridden Properties

        public override Type Type
        {
            get { return typeof(MasterVault); }
        }

        public override ISearchProvider SearchProvider
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// The type acts as its own tree node provider.
        /// </summary>
        public override ITreenodeProvider TreenodeProvider
        {
            get
            {
                return this;
            }
        }
        #endregion

        #region Override Methods
        public override IViewProvider ContentViewProvider(IExplorerObject instance)
        {
            return m_viewProvider;
        }
        #endregion


        #region ITreenodeProvider Members

        public IExplorerTreenode GetRootnode()
        {
            return null;
        }

        /// <summary>
        /// Returns the entry that the application's type manager holds for Vault.
        /// </summary>
        public IExplorerObjectType GetContainedType()
        {
            return ExplorerApp.Application.ExplorerTypeManager[typeof(Vault)];
        }

        public IExplorerTreenode GetSearchFolder()
        {
            return null;
        }

        public IExplorerTreenode GetTrashBinNode()
        {
            return null;
        }
        #endregion
    }
}
