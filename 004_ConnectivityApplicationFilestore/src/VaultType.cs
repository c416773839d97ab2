/*
 * Registers Vault with the explorer framework and supplies its report view. One
 * VaultViewReportControl is built in the constructor and wrapped in a single view provider.
 * ContentViewProvider returns that provider for every vault instance, whatever the argument. The
 * type is its own tree node provider and names no contained type.
 */
using System;
using Connectivity.Common.Windows;
using Connectivity.Explorer.Framework;

namespace Connectivity.Application.FilestoreConsole
{

    public class VaultType : IExplorerObjectType, ITreenodeProvider
    {
        #region Member Variables
        private ViewProvider m_viewProvider = null;
        #endregion

        #region Constructor
        public VaultType()
        {
            IExplorerControl reportControl = new VaultViewReportControl();
            m_viewProvider = new ViewProvider(reportControl, false);
        }
        #endregion

        #region Overridden Properties

        public override Type Type
        {
            get { return typeof(Vault); }
        }

        public override ISearchProvider SearchProvider
        {
            get
            {
                return null;
            }
        }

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

        #endregion
    }
}
